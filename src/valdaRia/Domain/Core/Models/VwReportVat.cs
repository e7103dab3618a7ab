namespace valdaRia.Domain.Core.Models
{
    /// <summary>
    /// Row of the view dbo.vwReportVats: the VAT totals of one job order.
    /// </summary>
    public class VwReportVat
    {
        public string CompanyCode { get; set; }
        public string JobOrderNo { get; set; }
        public DateTime DateCreated { get; set; }
        public int TotalDocument { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal VatAmount { get; set; }
    }
}
