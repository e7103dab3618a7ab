using System;

namespace valdaRia.Core.Domain.Models
{
    /// <summary>
    /// A document's transfer to the Revenue Department (functions dbo.TransferDeliveryReport and
    /// dbo.TransferDeliveryReport2). StatusId is the RD status code.
    /// </summary>
    public class TransferDeliveryReport
    {
        public string DocumentNo { get; set; }
        public string DocumentType { get; set; }
        public string JobOrderNo { get; set; }
        public string ConversationId { get; set; }
        public string Channel { get; set; }
        public int StatusId { get; set; }
        public DateTime? DateStarted { get; set; }
        public DateTime? DateIssued { get; set; }
        public DateTime? DateProcessed { get; set; }
    }
}
