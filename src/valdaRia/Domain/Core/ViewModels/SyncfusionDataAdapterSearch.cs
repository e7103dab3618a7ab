namespace valdaRia.Domain.Core.ViewModels
{
    /// <summary>
    /// A grid search: Key matched with Operator (contains when none is given) against each of
    /// Fields.
    /// </summary>
    public class SyncfusionDataAdapterSearch
    {
        public List<string> Fields { get; set; } = [];

        public string? Operator { get; set; }

        public string? Key { get; set; }

        /// <summary>
        /// The condition for one field, e.g. "[Keyword] LIKE '%' + @params_0 + '%'".
        /// </summary>
        public string ToString(string propertyName, string parameterName)
        {
            return SyncfusionDataAdapterPredicate.ColumnCondition(Operator ?? "contains", propertyName, parameterName, Key == null);
        }
    }
}
