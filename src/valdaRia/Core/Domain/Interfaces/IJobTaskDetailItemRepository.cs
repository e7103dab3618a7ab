/*
 * Returns a document's items as JobTaskDetailItemDto, the type the mapping profile maps
 * JobTaskDetailItem to.
 */
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface IJobTaskDetailItemRepository : IRepository<JobTaskDetailItem>
    {
        Task<List<JobTaskDetailItemDto>> GetJobTaskDetailItemsAsync(string eTaxNo, string documentNo, string companyCode);
    }
}
