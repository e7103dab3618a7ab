namespace valdaRia.Core.Domain.ViewModels.Dashboard
{
    /// <summary>
    /// How many documents of one type a company issued in one month of the requested year.
    /// </summary>
    public class DashboardTransaction
    {
        public int Month { get; set; }
        public string DocumentType { get; set; }
        public int Count { get; set; }
    }
}
