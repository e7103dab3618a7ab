using valdaRia.Domain.Core.Interfaces;

namespace valdaRia.EntityFrameworkCore.EventSourcing
{
    /// <summary>
    /// The IEventStore implementation that AddValdaRiaDbContext registers. It needs no dependencies;
    /// events reach the EventLogs table through IEventStoreRepository.
    /// </summary>
    public class SqlEventStore : IEventStore
    {
    }
}
