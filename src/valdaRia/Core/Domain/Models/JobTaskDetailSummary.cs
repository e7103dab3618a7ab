using System;

namespace valdaRia.Core.Domain.Models
{
    /// <summary>
    /// A document of a job with its delivery statuses (table-valued function dbo.TvfJobTaskDetails).
    /// The status columns hold 0 when nothing has happened yet.
    /// </summary>
    public class JobTaskDetailSummary
    {
        public string DocumentNo { get; set; }
        public string EtaxNo { get; set; }
        public string CompanyCode { get; set; }
        public string DocumentType { get; set; }
        public DateTime? DateDocument { get; set; }
        public int StatusId { get; set; }
        public int TransferRdStatus { get; set; }
        public int SmsDeliveryStatus { get; set; }
        public int EmailDeliveryStatus { get; set; }
        public int XmlStatus { get; set; }
        public int PdfStatus { get; set; }

        /// <summary>Searchable text of the document (numbers and recipients).</summary>
        public string Keyword { get; set; }
    }
}
