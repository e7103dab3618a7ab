/*
 * Job task detail access for the Syncfusion grid and for sending. It covers lookups by
 * conversation id, document number or e-tax number, and the details to e-mail or text for a task.
 * It also holds existence checks per company and product, status, revise and RD status updates,
 * failure lists for a date range, and MUI grid summaries with their filter dropdowns.
 */
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Domain.Core.Dtos;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface IJobTaskDetailRepository : IRepository<JobTaskDetail>
    {
        /// <summary>
        /// GetByKey has four overloads: by conversation id alone, by e-tax number and document
        /// number, with the company code added, and by company, product, template, document number
        /// and conversation id together.
        /// </summary>
        Task<JobTaskDetail> GetByKey(string conversationId);
        Task<JobTaskDetail> GetByDocumentNoAsync(string documentNo);
        Task<JobTaskDetail> GetByDocumentNoAsync(string documentNo, string companyCode);
        Task<JobTaskDetail> GetByKey(string eTaxNo, string documentNo);
        Task<JobTaskDetail> GetByKey(string eTaxNo, string documentNo, string companyCode);
        Task<JobTaskDetail> GetByKey(string companyCode, string productCode, string templateNo, string documentNo, string conversationId);
        Task<List<JobTaskDetail>> GetByTaskNo(string eTaxNo);
        /// <summary>
        /// Grid overload of GetByTaskNo; companyCode is optional, and dateLimit is
        /// default(DateTime) when left out.
        /// </summary>
        Task<ListWithIndexOf<JobTaskDetailSummary>> GetByTaskNo(string eTaxNo, SyncfusionDataAdapterRequest adapterRequest, string? companyCode = null, DateTime dateLimit = default);
        Task<VwJobTaskDetailHistory> GetTaskDetail(string eTaxNo, string documentNo, string? companyCode = null);
        Task<List<JobTaskDetail>> GetForSendEmailByTaskNo(string eTaxNo);
        Task<List<JobTaskDetail>> GetForSendSmsByTaskNo(string eTaxNo);
        Task<bool> IsDocumentExistByCodeAsync(string documentCode, string companyCode, string productCode, string templateNo);
        Task<bool> IsDocumentSentByCodeAsync(string documentCode, string companyCode, string productCode, string templateNo);
        Task UpdateStatusToReviseByDocumentNo(string documentNo, string companyCode, string productCode, string templateNo);
        Task<List<JobTaskDetail>> GetJobEmailFailByCompanyCodeAndDate(string companyCode, DateTime dateStart, DateTime dateEnd);
        Task<List<JobTaskDetail>> GetJobSmsFailByCompanyCodeAndDate(string companyCode, DateTime dateStart, DateTime dateEnd);
        Task<bool> UpdateJobStatusByJobNo(string eTaxNo, valdaRia.Core.Domain.Models.Enums.JobStatus status);
        Task<bool> UpdateEmailStatusReport(string eTaxNo, string documentNo, DeliveryStatus status);
        Task<bool> IsHaveDocumentByCompanyCode(string companyCode);
        Task<bool> IsHaveDocumentToRdByCompanyCode(string companyCode);
        /// <summary>
        /// Despite the Is prefix, both overloads return lists: document numbers for a company and
        /// delivery model, or duplicate rows for a manual job.
        /// </summary>
        Task<List<string>> IsExistDocumentNoByTypeAsync(string companyCode, DeliveryModel documentDelivery);
        Task<List<JobTaskDetailManualDuplicateDto>> IsExistDocumentNoByTypeAsync(JobTaskManualDto jobTask);
        /// <summary>
        /// This method and UpdateRDStatusAsync return int rather than bool; the RD status argument
        /// is nullable, so a caller can pass no status.
        /// </summary>
        Task<int> UpdateJobTaskDetailsByDocuments(string etaxNo, List<string> documents);
        Task<int> UpdateRDStatusAsync(string etaxNo, string documentNo, TransferRdStatus? status);
        Task<MuiDataGridResponse<JobTaskDetailSummaryDto>> GetJobTaskDetailSummaryAsync(string companyCode, MuiDataGridQueryOption query);
        /// <summary>
        /// The three dropdown calls take the same company code and grid query and return text-value
        /// pairs for the created-by, seller name and document type filters.
        /// </summary>
        Task<List<TextValue>> GetJobTaskDetailCreatedByDropdownItemsAsync(string companyCode, MuiDataGridQueryOption query);
        Task<List<TextValue>> GetJobTaskDetailSellerNameDropdownItemsAsync(string companyCode, MuiDataGridQueryOption query);
        Task<List<TextValue>> GetJobTaskDetailDocumentTypeDropdownItemsAsync(string companyCode, MuiDataGridQueryOption query);
        Task<JobTaskDetail> GetByTaskEtaxNoAndDocumentNo(string eTaxNo, string documentNo);
        Task<List<JobTaskDetail>> GetJobTaskDetailsByEtaxNoAsync(string etaxNo, bool isGenerated);
        Task<JobTaskDetail> GetJobTaskDetailByConversationIdAsync(string conversationId);
        /// <summary>
        /// Every filter is optional, and take is 100 unless the caller passes another value.
        /// </summary>
        Task<List<JobTaskDetail>> GetJobTaskDetailsAsync(string? conversationId = null, DateTime? startDate = null, DateTime? endDate = null, int take = 100);
        /// <summary>
        /// trackChange is false unless given.
        /// </summary>
        Task<List<JobTaskDetail>> GetByDocumentNoListAsync(List<string> documentNos, string companyCode, bool trackChange = false);
    }
}
