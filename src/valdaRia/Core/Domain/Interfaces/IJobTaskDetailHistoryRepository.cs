/*
 * Reads the history rows of one document, keyed by e-tax number, document number and company code,
 * and adds rows one at a time or as a list.
 */
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface IJobTaskDetailHistoryRepository : IRepository<JobTaskDetailHistory>
    {
        Task<List<JobTaskDetailHistory>> GetAsync(string eTaxNo, string documentNo, string companyCode);
        Task AddAsync(JobTaskDetailHistory detailHistory);
        Task AddRangeAsync(List<JobTaskDetailHistory> detailHistories);
    }
}
