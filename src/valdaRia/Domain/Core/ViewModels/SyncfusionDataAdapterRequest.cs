namespace valdaRia.Domain.Core.ViewModels
{
    /// <summary>
    /// The request a Syncfusion DataManager sends. Where, Search and Sorted stay null when the grid
    /// sends none: SyncfusionDataAdapter reads null as "no filter" and "default order".
    /// </summary>
    public class SyncfusionDataAdapterRequest
    {
        public int Skip { get; set; }

        public int Take { get; set; }

        public bool RequiresCounts { get; set; }

        /// <summary>
        /// The column to count rows by, or null for no summary.
        /// </summary>
        public string? IncludePropertySummary { get; set; }

        public List<SyncfusionDataAdapterPredicate>? Where { get; set; }

        public List<SyncfusionDataAdapterSearch>? Search { get; set; }

        public List<SyncfusionDataAdapterSort>? Sorted { get; set; }
    }
}
