/*
 * Job task reads and a status update. It provides a Syncfusion grid page bounded by a date limit
 * and one summary by e-tax number with an optional company code and date limit. Tasks can also be
 * found by job order number or e-tax number, or selected by a regenerate request.
 */
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Domain.Core.Dtos;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface IJobTaskRepository : IRepository<JobTask>
    {
        Task<ListWithIndexOf<JobTaskSummary>> GetTasks(string companyCode, SyncfusionDataAdapterRequest adapterRequest, DateTime dateLimit);
        Task<JobTaskSummary> GetTaskById(string eTaxNo, string companyCode = null, DateTime? dateLimit = null);
        Task<JobTaskSummary> UpdateJobStatusByJobNo(string eTaxNo, JobStatus status);
        Task<JobTask> GetTaskByJobOrderNo(string jobOrderNo);
        Task<List<JobTask>> GetJobTasksByCompanyCode(ReGenerateDocumentDto reGenerateDocument);
        Task<JobTask> GetJobTaskByEtaxNoAsync(string etaxNo);
    }
}
