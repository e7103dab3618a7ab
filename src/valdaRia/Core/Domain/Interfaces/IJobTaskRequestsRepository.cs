/*
 * Job task requests: add one, look one up by Guid key, by LINE user id, or by LIFF id within a
 * company, and count new ones. It can also update the status or the document URI, page requests
 * for the MUI grid, and link a LINE user id to a guest id.
 */
using valdaRia.Core.Domain.Models;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface IJobTaskRequestsRepository : IRepository<JobTaskRequests>
    {
        Task<JobTaskRequests> AddJobTaskRequest(JobTaskRequests data);
        Task<JobTaskRequests> GetJobRequestByKey(Guid key);
        Task<List<JobTaskRequests>> GetJobRequestByLineUserId(string lineUserId);
        Task<List<JobTaskRequests>> GetJobRequestByLiffId(string liffId, string companyCode);
        Task<int> GetCountNewJobRequest(string companyCode);
        /// <summary>
        /// Both updates take the current request and return a request.
        /// </summary>
        Task<JobTaskRequests> UpdateStatus(int statusId, JobTaskRequests currentData);
        Task<JobTaskRequests> UpdateDocumentUri(Uri documentUri, JobTaskRequests currentData);
        Task<MuiDataGridResponse<JobTaskRequestSummary>> GetJobRequestSummaries(string companyCode, MuiDataGridQueryOption query);
        Task<bool> UpdateLineUserIdByGuestGuIdAsync(string lineUserId, string guestGuId);
    }
}
