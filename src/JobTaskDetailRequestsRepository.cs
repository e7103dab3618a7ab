/*
 * Adds and reads detail records linked to a job task request through Entity Framework. Queries use
 * the inherited DbSet, and saves go through the injected context.
 */
using System;
using System.Threading.Tasks;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace valdaRia.Core.Data.Repository;

public class JobTaskDetailRequestsRepository : Repository<JobTaskDetailRequests>, IJobTaskDetailRequestsRepository
{
    private readonly ValdaRiaDbContext _context;

    public JobTaskDetailRequestsRepository(ValdaRiaDbContext context) : base(context)
    {
        _context = context;
    }

    public async Task<JobTaskDetailRequests> AddJobDetailRequest(JobTaskDetailRequests data)
    {
        DbSet.Add(data);
        // The added entity is returned only when the save reports at least one written row;
        // otherwise the caller gets null.
        if (await _context.SaveChangesAsync() > 0)
        {
            return data;
        }

        return null;
    }

    public async Task<JobTaskDetailRequests> GetJobDetailRequest(Guid jobTaskRequestId)
    {
        // The related JobTaskRequests navigation is loaded eagerly, and the first detail matching
        // the request id is returned, or null if none matches.
        return await DbSet.Include(it => it.JobTaskRequests)
            .FirstOrDefaultAsync(w => w.JobTaskRequestId == jobTaskRequestId);
    }
}
