/*
 * Looks up one SmsdeliveryReport by its full key of e-tax number, company, product, template,
 * document and telephone, and pages SmsDeliveryReportSummary rows bounded by a dateLimit.
 */
using valdaRia.Core.Domain.Models;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface ISmsDeliveryReportRepository : IRepository<SmsdeliveryReport>
    {
        Task<SmsdeliveryReport> GetSmsReport(string eTaxNo, string companyCode, string productCode, string templateNo, string documentNo, string telNo);
        Task<ListWithIndexOf<SmsDeliveryReportSummary>> GetSmsReportSummary(string companyCode, SyncfusionDataAdapterRequest adapterRequest, DateTime dateLimit);
    }
}
