/*
 * MUI data grid counterpart of IJobTaskRepository.GetTasks, bounded by the same kind of date
 * limit.
 */
using valdaRia.Core.Domain.Models;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface IJobTaskV2Repository : IRepository<JobTask>
    {
        Task<MuiDataGridResponse<JobTaskSummary>> GetTasks(string companyCode, MuiDataGridQueryOption request, DateTime dateLimit);
    }
}
