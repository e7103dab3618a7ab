using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace valdaRia.Core.Data.Repository;

/// <summary>
/// Provides data access methods for <see cref="JobTaskDetailHistory"/> entities, including query and persistence operations.
/// </summary>
public class JobTaskDetailHistoryRepository : Repository<JobTaskDetailHistory>, IJobTaskDetailHistoryRepository
{
    /// <summary>
    /// Initializes a new instance of the <see cref="JobTaskDetailHistoryRepository"/> class.
    /// </summary>
    /// <param name="context">The database context.</param>
    public JobTaskDetailHistoryRepository(ValdaRiaDbContext context) : base(context)
    {
    }

    /// <summary>
    /// Retrieves job task detail histories for a specific eTax number and document number filtered by company code.
    /// </summary>
    /// <param name="eTaxNo">The eTax number.</param>
    /// <param name="documentNo">The document number.</param>
    /// <param name="companyCode">The company code.</param>
    /// <returns>A list of matching job task detail histories.</returns>
    public async Task<List<JobTaskDetailHistory>> GetAsync(string eTaxNo, string documentNo, string companyCode)
    {
        // The query is tracked, so callers can modify the returned entities and save them through
        // the same context. No match gives an empty list.
        return await DbSet
            .Where(x => x.EtaxNo == eTaxNo && x.DocumentNo == documentNo && x.CompanyCode == companyCode)
            .ToListAsync();
    }

    /// <summary>
    /// Adds a single job task detail history record and saves changes asynchronously.
    /// </summary>
    /// <param name="detailHistory">The job task detail history to add.</param>
    /// <returns>A task that completes when the entity has been persisted.</returns>
    public async Task AddAsync(JobTaskDetailHistory detailHistory)
    {
        // The record is saved straight away, so each call costs one round trip to the database.
        await DbSet.AddAsync(detailHistory);
        await SaveChangesAsync();
    }

    /// <summary>
    /// Adds a range of job task detail history records and saves changes asynchronously.
    /// </summary>
    /// <param name="detailHistories">The job task detail histories to add.</param>
    /// <returns>A task that completes when the entities have been persisted.</returns>
    public async Task AddRangeAsync(List<JobTaskDetailHistory> detailHistories)
    {
        // All records are committed in a single SaveChanges call. For an empty list, nothing is
        // inserted.
        await DbSet.AddRangeAsync(detailHistories);
        await SaveChangesAsync();
    }
}
