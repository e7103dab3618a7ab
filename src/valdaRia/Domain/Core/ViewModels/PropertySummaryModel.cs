namespace valdaRia.Domain.Core.ViewModels
{
    /// <summary>
    /// The number of rows that hold one value of the summarised column.
    /// </summary>
    public class PropertySummaryModel
    {
        public string? Key { get; set; }

        public int Count { get; set; }
    }
}
