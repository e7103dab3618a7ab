/*
 * Adds to the EventLog repository a Store call that saves a StoredEvent.
 */
using valdaRia.Domain.Core.Events;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Domain.Core.Interfaces
{
    public interface IEventStoreRepository : IRepository<EventLog>
    {
        Task Store(StoredEvent theEvent);
    }
}
