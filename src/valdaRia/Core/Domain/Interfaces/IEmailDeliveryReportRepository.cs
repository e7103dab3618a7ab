/*
 * E-mail delivery report access. It offers a Syncfusion grid summary bounded by a date limit, and
 * a lookup and status updates keyed by e-tax number and document number. It also returns error
 * lists for a time range and batches of deliveries to retry.
 */
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface IEmailDeliveryReportRepository : IRepository<EmailDeliveryReport>
    {
        Task<ListWithIndexOf<EmailDeliveryReportSummary>> GetEmailReportSummary(string companyCode, SyncfusionDataAdapterRequest adapterRequest, DateTime dateLimit);
        /// <summary>
        /// email is null when the caller leaves it out.
        /// </summary>
        Task<EmailDeliveryReport> GetReportByETaxNoAndDocumentNo(string eTaxNo, string documentNo, string email = null);
        /// <summary>
        /// The overload below also takes an e-mail address; both use an empty string as the message
        /// by default.
        /// </summary>
        Task<bool> UpdateEmailStatusReport(string eTaxNo, string documentNo, DeliveryStatus status, string message = "");
        Task<bool> UpdateEmailStatusReport(string eTaxNo, string documentNo, string emailAddress, DeliveryStatus status, string message = "");
        Task<List<EmailDeliveryReportError>> GetEmailDeliveryReportErrorAsync(DateTime start, DateTime end);
        Task<List<EmailDeliveryReport>> GetEmailDeliveriesToRetryAsync(int batchSize, DateTime startDate, DateTime jobStartTime);
    }
}
