/*
 * A logged message: its type, the Guid of the aggregate it concerns, its data as text, the user
 * and the time.
 */
namespace valdaRia.Domain.Core.Models
{
    public class EventLog
    {
        public int Id { get; set; }
        public string MessageType { get; set; }
        public Guid AggregateId { get; set; }
        public string Data { get; set; }
        public string User { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
