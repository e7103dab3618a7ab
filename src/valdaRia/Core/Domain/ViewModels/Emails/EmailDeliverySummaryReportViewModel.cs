namespace valdaRia.Core.Domain.ViewModels.Emails
{
    /// <summary>
    /// Number of e-mails of one company in one status.
    /// </summary>
    public class EmailDeliverySummaryReportViewModel
    {
        public string CompanyCode { get; set; }
        public string CompanyName { get; set; }
        public int StatusId { get; set; }
        public string Message { get; set; }
        public int Qty { get; set; }
    }
}
