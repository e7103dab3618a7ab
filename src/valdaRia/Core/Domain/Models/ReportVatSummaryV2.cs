/*
 * Grid row for the V2 daily summaries and their Xlsx export, with the same six fields as
 * ReportVatSummary.
 */
namespace valdaRia.Core.Domain.Models
{
    /// <summary>
    /// Grid row of the view dbo.vwReportVats.
    /// </summary>
    public class ReportVatSummaryV2
    {
        public string CompanyCode { get; set; }
        public string JobOrderNo { get; set; }
        public DateTime DateCreated { get; set; }
        public int TotalDocument { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal VatAmount { get; set; }
    }
}
