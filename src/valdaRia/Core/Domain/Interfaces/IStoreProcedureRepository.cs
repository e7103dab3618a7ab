/*
 * Contract for the database routines behind dashboards, reports and status maintenance.
 * TransactionSummary and JobSummary return their results directly, while the other methods return
 * tasks. The dashboard count and metric methods share one parameter shape: a company, a date
 * window, a dateField and a CancellationToken.
 */
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Domain.ViewModels.Dashboard;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface IStoreProcedureRepository
    {
        List<TransactionSummaryModel> TransactionSummary(string companyCode, int datePart, DateTime start, DateTime? end = null, string productCode = null);
        /// <summary>
        /// type selects JobSummaryType.Job or Document, so the same JobSummaryModel totals hold
        /// either job counts or document counts.
        /// </summary>
        JobSummaryModel JobSummary(string companyCode, JobSummaryType type, DateTime start, DateTime? end = null, string productCode = null);
        Task FixIssueStatus(DateTime start, DateTime end);
        Task UpdateReportDateDocumentByETaxNo(string companyCode, string eTaxNo);
        Task<List<DashboardDeliveryStatusCount>> GetDashboardEmailCountAsync(string companyCode, DateTime dateStart, DateTime dateEnd, string dateField, CancellationToken cancellationToken);
        Task<List<DashboardDeliveryStatusCount>> GetDashboardSmsCountAsync(string companyCode, DateTime dateStart, DateTime dateEnd, string dateField, CancellationToken cancellationToken);
        Task<DashboardMetric> GetDashboardMetricAsync(string companyCode, DateTime dateStart, DateTime dateEnd, string dateField, CancellationToken cancellationToken);
        Task<List<DashboardDeliveryStatusCount>> GetDashboardTransferRdAsync(string companyCode, DateTime dateStart, DateTime dateEnd, string dateField, CancellationToken cancellationToken);
        /// <summary>
        /// This method takes a year and a single types string instead of the date window used by
        /// the methods above.
        /// </summary>
        Task<List<DashboardTransaction>> GetDashboardTransactionsAsync(string companyCode, int year, string types, string dateField, CancellationToken cancellationToken);
        Task<List<ReportJobTaskDetailWithCancelHistory>> GetReportJobTaskDetailWithCancelHistoriesAsync(string companyCode, DateTime dateStart, DateTime dateEnd, CancellationToken cancellation = default);
        /// <summary>
        /// Returns ReportJobTaskDaily rows for one product in a date window. templateNo, page,
        /// pageSize and documentType are optional and default to null.
        /// </summary>
        Task<List<ReportJobTaskDaily>> DataGridDailyReport(string companyCode, string productCode, DateTime dateStart, DateTime dateEnd, string templateNo = null, int? page = null, int? pageSize = null, string documentType = null, CancellationToken cancellationToken = default);
    }
}
