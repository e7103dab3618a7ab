/*
 * A delivery result for one RD conversation id: an optional status, a message, and its creation
 * and modification times.
 */
namespace valdaRia.Domain.Core.Models
{
    public class RdDeliveryReport
    {
        public int Id { get; set; }
        public string ConversationId { get; set; }
        public int? StatusId { get; set; }
        public string Message { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime? DateModified { get; set; }
    }
}
