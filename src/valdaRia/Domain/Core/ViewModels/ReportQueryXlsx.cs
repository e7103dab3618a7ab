using System;

namespace valdaRia.Domain.Core.ViewModels
{
    /// <summary>
    /// Filters of a report export. A missing StartDate or EndDate defaults to the company's
    /// creation date or to now; an empty or null array adds no filter.
    /// </summary>
    public class ReportQueryXlsx
    {
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string Keyword { get; set; }
        public string[] ProductCode { get; set; }
        public string[] DocumentCode { get; set; }

        /// <summary>E-mail/SMS status groups: 0 queuing, 1 success, 2 error, 3 cancel.</summary>
        public string[] StatusGroup { get; set; }

        /// <summary>RD status codes as the RD grid offers them (each expands to its group).</summary>
        public string[] RdStatus { get; set; }

        public int[] TransferRdStatus { get; set; }
        public int[] SmsDeliveryStatus { get; set; }
        public int[] EmailDeliveryStatus { get; set; }
        public int[] XmlStatus { get; set; }
        public int[] PdfStatus { get; set; }
    }
}
