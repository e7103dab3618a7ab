/*
 * Reads VAT report data for one company: a paged list of summaries, details filtered by a job
 * order number, and a single ReportVat record for that job order.
 */
using valdaRia.Core.Domain.Models;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface IReportRepository
    {
        Task<ListWithIndexOf<ReportVatSummary>> GetReportVatSummaries(string companyCode, SyncfusionDataAdapterRequest adapterRequest);
        Task<ListWithIndexOf<ReportVatDetail>> GetReportVatDetail(string companyCode, string jobOrderNo, SyncfusionDataAdapterRequest adapterRequest);
        Task<ReportVat> GetReportVatSummary(string companyCode, string jobOrderNo);
    }
}
