/*
 * Adds a job task detail request and reads one back by its Guid key.
 */
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface IJobTaskDetailRequestsRepository : IRepository<JobTaskDetailRequests>
    {
        Task<JobTaskDetailRequests> AddJobDetailRequest(JobTaskDetailRequests data);
        Task<JobTaskDetailRequests> GetJobDetailRequest(Guid jobTaskRequestId);
    }
}
