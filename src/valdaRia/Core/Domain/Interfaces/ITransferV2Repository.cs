/*
 * Transfer reports for a company as grid pages in two row shapes, TransferDeliveryReport and
 * TransferDeliveryReportV2. A V2 list for Xlsx export takes a CancellationToken that defaults to
 * none.
 */
using valdaRia.Core.Domain.Models;
using valdaRia.Domain.Core.ViewModels;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface ITransferV2Repository
    {
        Task<MuiDataGridResponse<TransferDeliveryReport>> GetTransferReports(string companyCode, MuiDataGridQueryOption queryOption);
        Task<MuiDataGridResponse<TransferDeliveryReportV2>> GetTransferReportsV2(string companyCode, MuiDataGridQueryOption query);
        Task<List<TransferDeliveryReportV2>> GetTransferReportSummaryXlsx(string companyCode, ReportQueryXlsx request, CancellationToken cancellationToken = default);
    }
}
