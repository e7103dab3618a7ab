namespace valdaRia.Domain.Core.Events
{
    /// <summary>
    /// A domain event as it is stored in the event log.
    /// </summary>
    public class StoredEvent
    {
        public string MessageType { get; set; }
        public Guid AggregateId { get; set; }
        public string Data { get; set; }
        public string User { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
