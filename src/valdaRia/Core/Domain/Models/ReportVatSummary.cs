using System;

namespace valdaRia.Core.Domain.Models
{
    /// <summary>
    /// The VAT totals of one job order (view dbo.vwReportVats).
    /// </summary>
    public class ReportVatSummary
    {
        public string CompanyCode { get; set; }
        public string JobOrderNo { get; set; }
        public DateTime DateCreated { get; set; }
        public int TotalDocument { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal VatAmount { get; set; }
    }
}
