/*
 * Keeps the raw data received for one RD conversation id, with the time it was logged.
 */
namespace valdaRia.Domain.Core.Models
{
    public class RdResponseLog
    {
        public int Id { get; set; }
        public string ConversationId { get; set; }
        public string RawData { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
