namespace valdaRia.Core.Domain.ViewModels.Dashboard
{
    /// <summary>
    /// A company's totals over a date range.
    /// </summary>
    public class DashboardMetric
    {
        public int TotalJob { get; set; }
        public int TotalDocument { get; set; }
        public int TotalEmail { get; set; }
        public int TotalSms { get; set; }
        public int TotalTransferRd { get; set; }
    }
}
