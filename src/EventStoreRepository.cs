using AutoMapper;
using valdaRia.Domain.Core.Events;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Data.Repository;

/// <summary>
/// Provides data access methods for stored domain events.
/// </summary>
public class EventStoreRepository : Repository<EventLog>, IEventStoreRepository
{
    private readonly IMapper mapper;

    /// <summary>
    /// Initializes a new instance of the <see cref="EventStoreRepository"/> class.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="mapper">The object mapper.</param>
    public EventStoreRepository(ValdaRiaDbContext context, IMapper mapper) : base(context)
    {
        this.mapper = mapper;
    }

    /// <summary>
    /// Stores a domain event in the event log.
    /// </summary>
    /// <param name="theEvent">The domain event to store.</param>
    /// <returns>A task that completes when the event has been persisted.</returns>
    public async Task Store(StoredEvent theEvent)
    {
        // The stored event is mapped to the persisted EventLog shape before it is added, so the
        // mapping configuration decides which columns are filled.
        var storedEvent = this.mapper.Map<EventLog>(theEvent);

        this.Db.EventLogs.Add(storedEvent);
        // Each event is saved at once. Any other pending changes on the same context are committed
        // together with it.
        await this.Db.SaveChangesAsync();
    }
}
