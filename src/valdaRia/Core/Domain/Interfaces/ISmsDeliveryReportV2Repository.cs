/*
 * Reads a company's SmsDeliveryReportSummary rows two ways: as a grid page driven by
 * MuiDataGridQueryOption, and as a full list for an Xlsx export request.
 */
using valdaRia.Core.Domain.Models;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface ISmsDeliveryReportV2Repository : IRepository<SmsdeliveryReport>
    {
        Task<MuiDataGridResponse<SmsDeliveryReportSummary>> GetSmsReportSummary(string companyCode, MuiDataGridQueryOption query);
        Task<List<SmsDeliveryReportSummary>> GetSmsReportSummaryXlsx(string companyCode, ReportQueryXlsx request);
    }
}
