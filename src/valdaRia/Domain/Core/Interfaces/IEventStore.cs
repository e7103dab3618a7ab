namespace valdaRia.Domain.Core.Interfaces
{
    /// <summary>
    /// The event store service registered for dependency injection. It declares no members: events
    /// are saved through IEventStoreRepository.Store.
    /// </summary>
    public interface IEventStore
    {
    }
}
