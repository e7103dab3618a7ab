/*
 * Carries one document's tax figures: its buyer, and TotalAmount and VatAmount as decimal.
 */
namespace valdaRia.Core.Domain.ViewModels
{
    /// <summary>
    /// Grid row of the view dbo.vwReportTax.
    /// </summary>
    public class ReportTaxViewModel
    {
        public string CompanyCode { get; set; }
        public string EtaxNo { get; set; }
        public string DocumentNo { get; set; }
        public string DocumentType { get; set; }
        /// <summary>
        /// Nullable, so rows without a document date still load.
        /// </summary>
        public DateTime? DateDocument { get; set; }
        public string BuyerTaxNo { get; set; }
        public string BuyerName { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal VatAmount { get; set; }
    }
}
