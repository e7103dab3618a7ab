using System;

namespace valdaRia.Core.Domain.Models
{
    /// <summary>
    /// The VAT of one document (functions dbo.ReportVatDetails and dbo.ReportDailyJobDetails).
    /// </summary>
    public class ReportVatDetail
    {
        public string DocumentNo { get; set; }
        public string JobOrderNo { get; set; }
        public string DocumentType { get; set; }
        public DateTime? DateDocument { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal VatAmount { get; set; }
    }
}
