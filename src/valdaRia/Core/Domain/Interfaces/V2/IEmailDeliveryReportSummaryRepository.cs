/*
 * Two cancellable reads for one company up to a dateLimit: summary view models and detail view
 * models.
 */
using valdaRia.Core.Domain.ViewModels.Emails;

namespace valdaRia.Core.Domain.Interfaces.V2
{
    public interface IEmailDeliveryReportSummaryRepository
    {
        Task<List<EmailDeliverySummaryReportViewModel>> GetEmailReportSummary(string companyCode, DateTime dateLimit, CancellationToken cancellationToken);
        Task<List<EmailDeliveryReportViewModel>> GetEmailReportDetail(string companyCode, DateTime dateLimit, CancellationToken cancellationToken);
    }
}
