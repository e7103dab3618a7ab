/*
 * Records one e-mail delivery of a document to an address: its status, send count, message, the
 * sent, modified and completed times, and the JobTaskDetail it belongs to.
 */
namespace valdaRia.Domain.Core.Models
{
    public class EmailDeliveryReport
    {
        public int Id { get; set; }
        public string EtaxNo { get; set; }
        public string DocumentNo { get; set; }
        public string EmailAddress { get; set; }
        /// <summary>
        /// A DeliveryStatus value.
        /// </summary>
        public int StatusId { get; set; }
        /// <summary>
        /// Nullable, so a row without a count reads null, not 0.
        /// </summary>
        public int? SendCount { get; set; }
        public string Message { get; set; }
        public DateTime DateSent { get; set; }
        public DateTime? DateModified { get; set; }
        public DateTime? DateCompleted { get; set; }
        /// <summary>
        /// The document, by EtaxNo and DocumentNo.
        /// </summary>
        public JobTaskDetail JobTaskDetail { get; set; }
    }
}
