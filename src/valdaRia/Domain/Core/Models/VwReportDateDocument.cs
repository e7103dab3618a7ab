namespace valdaRia.Domain.Core.Models
{
    /// <summary>
    /// Row of the view dbo.vwReportDateDocuments: the documents of one product and template on one document date.
    /// </summary>
    public class VwReportDateDocument
    {
        public string CompanyCode { get; set; }
        public string ProductCode { get; set; }
        public string TemplateNo { get; set; }
        public DateTime DateDocument { get; set; }
        public int TotalDocument { get; set; }
    }
}
