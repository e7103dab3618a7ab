namespace valdaRia.Domain.Core.ViewModels
{
    /// <summary>
    /// One sort column of a Syncfusion request; Direction is "ascending" or "descending".
    /// </summary>
    public class SyncfusionDataAdapterSort
    {
        public string? Name { get; set; }

        public string? Direction { get; set; }

        /// <summary>
        /// The ORDER BY item for the column, e.g. "[DocumentNo] DESC". Only "descending" or "desc"
        /// (any case) sort downwards; anything else sorts ASC.
        /// </summary>
        public string ToString(string propertyName)
        {
            var descending = string.Equals(Direction, "descending", StringComparison.OrdinalIgnoreCase)
                || string.Equals(Direction, "desc", StringComparison.OrdinalIgnoreCase);
            return $"[{propertyName.Replace("]", "]]")}] {(descending ? "DESC" : "ASC")}";
        }
    }
}
