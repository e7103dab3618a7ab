/*
 * MUI grid and report queries over job task details: per-task pages, daily pages, XLSX rows,
 * date-range rows with cancel history, latest details by document number, and counts. It also
 * filters a data import model.
 */
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.ViewModels.OutBoundModel;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface IJobTaskDetailV2Repository : IRepository<JobTaskDetail>
    {
        /// <summary>
        /// dateLimit is new DateTime(), the same as default(DateTime), when left out.
        /// </summary>
        Task<MuiDataGridResponse<JobTaskDetailSummary>> GetByTaskNo(string eTaxNo, MuiDataGridQueryOption request, string? companyCode = null, DateTime dateLimit = new());
        Task<MuiDataGridResponse<ReportJobTaskDaily>> GetJobTaskDetailsForDate(string companyCode, string productCode, string templateNo, string dateString, MuiDataGridQueryOption query);
        Task<List<JobTaskDetailSummary>?> GetJobDetailReportSummaryXlsx(string companyCode, string etaxNo, ReportQueryXlsx request);
        Task<List<ReportJobTaskDetailWithCancelHistory>> GetJobTaskByDateDocumentAsync(string companyCode, DateTime startDate, DateTime endDate);
        Task<List<JobTaskDetailDto>?> GetLatestJobTaskDetailsByDocumentNo(string companyCode, DocumentSearchRequest request);
        Task<MuiDataGridResponse<ReportJobTaskDetailCount>> GetReportJobTaskDetailCount(string companyCode, MuiDataGridQueryOption query);
        /// <summary>
        /// Both arguments are nullable, and a DataImportModel comes back.
        /// </summary>
        Task<DataImportModel> RemoveExistedDocument(string? companyCode, DataImportModel? model);
    }
}
