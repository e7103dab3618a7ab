/*
 * Report reads for one company shaped for a data grid. Each grid method takes a
 * MuiDataGridQueryOption and returns one MuiDataGridResponse page. The two Xlsx methods take a
 * ReportQueryXlsx and return plain lists of the same row types for export.
 */
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface IReportV2Repository
    {
        Task<MuiDataGridResponse<ReportTaxViewModel>> GetReportTax(string companyCode, MuiDataGridQueryOption query);
        Task<MuiDataGridResponse<ReportVatSummaryV2>> GetReportDailySummaries(string companyCode, MuiDataGridQueryOption query);
        Task<MuiDataGridResponse<ReportDateDocumentModel>> GetReportDateDocuments(string companyCode, MuiDataGridQueryOption query);
        /// <summary>
        /// Unlike the grid methods, this returns a single VwReportDateDocument for one product,
        /// template and date rather than a page.
        /// </summary>
        Task<VwReportDateDocument> GetProductDailyReportDateDocuments(string companyCode, string productCode, string templateNo, DateTime dateTime);
        Task<MuiDataGridResponse<ReportVatDetail>> GetReportDailyDetails(string companyCode, DateTime dateCycle, MuiDataGridQueryOption query);
        Task<List<ReportVatSummaryV2>> GetDailySummaryXlsL(string companyCode, ReportQueryXlsx request);
        Task<List<ReportTaxViewModel>> GetTaxSummaryXlsL(string companyCode, ReportQueryXlsx request);
    }
}
