using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Models
{
    /// <summary>
    /// An e-mail delivery still sending, with its document and its completed job.
    /// </summary>
    public class EmailDeliveryReportError
    {
        public EmailDeliveryReport EmailDeliveryReport { get; set; }
        public JobTaskDetail JobTaskDetail { get; set; }
        public JobTask JobTask { get; set; }
    }
}
