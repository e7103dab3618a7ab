using System;

namespace valdaRia.Core.Domain.Models
{
    /// <summary>
    /// An e-mail delivery of a document (function dbo.EmailReportSummary, procedure
    /// DataGrid_Email). StatusGroup: 0 queuing, 1 success, 2 error, 3 cancel.
    /// </summary>
    public class EmailDeliveryReportSummary
    {
        public string DocumentNo { get; set; }
        public string EtaxNo { get; set; }
        public string CompanyCode { get; set; }
        public string ProductCode { get; set; }
        public string DocumentType { get; set; }
        public string EmailAddress { get; set; }
        public int StatusId { get; set; }
        public int StatusGroup { get; set; }
        public string Message { get; set; }
        public DateTime? DateStart { get; set; }

        /// <summary>Searchable text of the delivery (numbers and address).</summary>
        public string Keyword { get; set; }
    }
}
