/*
 * MUI grid and XLSX versions of a company's e-mail report summary, plus reading and updating its
 * custom e-mail domain setting as a CreateCustomEmailModel.
 */
using valdaRia.Core.Domain.Models;
using valdaRia.Domain.Core.ViewModels;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface IEmailDeliveryReportV2Repository
    {
        Task<MuiDataGridResponse<EmailDeliveryReportSummary>> GetEmailReportSummary(string companyCode, MuiDataGridQueryOption query);
        Task<bool> UpdateCustomEmailDomain(CreateCustomEmailModel emailDomain, string companyCode, CancellationToken cancellationToken = default);
        Task<CreateCustomEmailModel> GetSettingByCompanyCode(string companyCode, CancellationToken cancellationToken = default);
        /// <summary>
        /// Unlike the other members, this one has no default for the cancellation token, so one
        /// must be passed.
        /// </summary>
        Task<List<EmailDeliveryReportSummary>> GetEmailReportSummaryXlsx(string companyCode, ReportQueryXlsx request, CancellationToken cancellationToken);
    }
}
