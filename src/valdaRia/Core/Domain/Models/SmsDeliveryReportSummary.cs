using System;

namespace valdaRia.Core.Domain.Models
{
    /// <summary>
    /// An SMS delivery of a document (function dbo.SmsReportSummary, procedure DataGrid_Sms).
    /// StatusGroup: 0 queuing, 1 success, 2 error, 3 cancel.
    /// </summary>
    public class SmsDeliveryReportSummary
    {
        public string DocumentNo { get; set; }
        public string EtaxNo { get; set; }
        public string CompanyCode { get; set; }
        public string ProductCode { get; set; }
        public string DocumentType { get; set; }
        public string SmstelNo { get; set; }
        public int StatusId { get; set; }
        public int StatusGroup { get; set; }
        public DateTime? DateStart { get; set; }

        /// <summary>Searchable text of the delivery (numbers and telephone number).</summary>
        public string Keyword { get; set; }
    }
}
