/*
 * Serves a company's report data in two shapes. Grid methods fill Dapper parameters and pass them,
 * with a view, a function expression or a stored procedure, to the MuiDataGridQueryOption helpers,
 * which run against the context and return a paged response. Export methods instead read whole
 * filtered lists through EF Core and map them with Mapster. Before that, each export method looks
 * up the company so it can fill in missing date bounds.
 */
using Dapper;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;
using Exceptionless;
using Mapster;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;

namespace valdaRia.Core.Data.Repository
{
    public class ReportV2Repository : IReportV2Repository
    {
        private readonly ValdaRiaDbContext dbContext;

        public ReportV2Repository(ValdaRiaDbContext dbContext)
        {
            this.dbContext = dbContext;
        }
        public Task<MuiDataGridResponse<ReportTaxViewModel>> GetReportTax(string companyCode, MuiDataGridQueryOption query)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@CompanyCode", companyCode);

            // Here the company filter comes from a where clause bound to @CompanyCode, because the
            // view takes no parameters.
            return query.CreateSqlStatementParams<ReportTaxViewModel>("[dbo].[vwReportTax]", "DateDocument", "*", "CompanyCode = @CompanyCode", parameters)
                .ToMuiDataGridResponseAsync(dbContext, query);
        }
        public Task<MuiDataGridResponse<ReportVatSummaryV2>> GetReportDailySummaries(string companyCode, MuiDataGridQueryOption query)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@CompanyCode", companyCode);

            return query.CreateSqlStatementParams<ReportVatSummaryV2>("[dbo].[vwReportVats]", "CompanyCode", "*", "CompanyCode = @CompanyCode", parameters)
                .ToMuiDataGridResponseAsync(dbContext, query);
        }
        /// <summary>
        /// This method calls a stored procedure, so paging, sorting and filter values are passed in
        /// explicitly as procedure parameters instead of being built into SQL text.
        /// </summary>
        public Task<MuiDataGridResponse<ReportDateDocumentModel>> GetReportDateDocuments(string companyCode, MuiDataGridQueryOption query)
        {
            var parameters = new DynamicParameters();

            parameters.Add("@CompanyCode", companyCode);
            parameters.Add("@Page", query.Page);
            parameters.Add("@PageSize", query.PageSize);

            // Only the first sort column is forwarded. With no sort entries, @SortBy and
            // @SortOrder are left out.
            if (query.SortModel.Count > 0)
            {
                parameters.Add("@SortBy", query.SortModel[0].Field);
                parameters.Add("@SortOrder", query.SortModel[0].Sort);
            }

            // The grid field names productCode and documentType are mapped to the procedure's
            // array filter parameters.
            query.AddArrayFilterParameters(parameters, new Dictionary<string, string>
            {
                {"productCode", "@ProductFilter"},
                {"documentType", "@DocumentTypeFilter"}
            });

            // The date range comes from the first dateDocument filter using onOrAfter for the
            // start and onOrBefore for the end.
            var startDate = query.FilterModel.Items.Where(it => it.Field == "dateDocument" && it.Operator == "onOrAfter").FirstOrDefault()?.Value?.ToString();
            var endDate = query.FilterModel.Items.Where(it => it.Field == "dateDocument" && it.Operator == "onOrBefore").FirstOrDefault()?.Value?.ToString();

            // A range is sent only when both bounds are present. A lone start or end date is
            // ignored.
            if (!string.IsNullOrEmpty(startDate) && !string.IsNullOrEmpty(endDate))
            {
                parameters.Add("@DateStart", startDate);
                parameters.Add("@DateEnd", endDate);
            }

            // Only the first quick-filter value becomes @Keyword. An empty array adds no keyword.
            if (query.FilterModel.QuickFilterValues.Length > 0)
            {
                parameters.Add("@Keyword", query.FilterModel.QuickFilterValues[0]);
            }

            return query.CreateProcedureStatement<ReportDateDocumentModel>("[dbo].[DataGrid_Report]", parameters)
                .ToMuiDataGridResponseAsync(dbContext, query);
        }
        /// <summary>
        /// Returns the first untracked row, or null when none matches. DateDocument must equal
        /// dateTime exactly, including its time part.
        /// </summary>
        public Task<VwReportDateDocument> GetProductDailyReportDateDocuments(string companyCode, string productCode, string templateNo, DateTime dateTime)
        {
            return dbContext.VwReportDateDocuments.AsNoTracking()
                .Where(c => c.CompanyCode == companyCode
                            && c.ProductCode == productCode
                            && c.TemplateNo == templateNo
                            && c.DateDocument == dateTime)
                .FirstOrDefaultAsync();
        }

        public Task<MuiDataGridResponse<ReportVatDetail>> GetReportDailyDetails(string companyCode, DateTime dateCycle, MuiDataGridQueryOption query)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@CompanyCode", companyCode);
            // The cycle date is sent as yyyy-MM-dd text, so its time part is dropped.
            parameters.Add("@DateCycle", dateCycle.ToString("yyyy-MM-dd"));

            return query.CreateSqlStatementParams<ReportVatDetail>("[dbo].[ReportDailyJobDetails](@CompanyCode, @DateCycle)", "DocumentNo", "*", string.Empty, parameters)
                .ToMuiDataGridResponseAsync(dbContext, query);
        }

        public async Task<List<ReportVatSummaryV2>> GetDailySummaryXlsL(string companyCode, ReportQueryXlsx request)
        {
            var company = await dbContext.Companies.FirstOrDefaultAsync(c => c.CompanyCode == companyCode);
            // An unknown company code yields null rather than an empty list.
            if (company == null) { return default; }

            // The defaults are written back into request, so the caller sees the filled values:
            // the start becomes the company's creation date and the end becomes the current time.
            request.StartDate ??= company.DateCreated;
            request.EndDate ??= ZonedDateTime.ZonedDateTimeHelper.Now;

            // Both bounds apply inclusively to DateCreated.
            var data = await dbContext.VwReportVats
                .Where(c => c.CompanyCode == companyCode && c.DateCreated >= request.StartDate && c.DateCreated <= request.EndDate)
                .AsNoTrackingWithIdentityResolution()
                .ToListAsync();

            return data.Adapt<List<ReportVatSummaryV2>>();
        }
        public async Task<List<ReportTaxViewModel>> GetTaxSummaryXlsL(string companyCode, ReportQueryXlsx request)
        {
            var company = await dbContext.Companies.FirstOrDefaultAsync(c => c.CompanyCode == companyCode);
            if (company == null) { return default; }

            request.StartDate ??= company.DateCreated;
            request.EndDate ??= ZonedDateTime.ZonedDateTimeHelper.Now;

            // The tax export bounds DateDocument inclusively, not DateCreated.
            var data = await dbContext.VwReportTaxes
                .Where(c => c.CompanyCode == companyCode && c.DateDocument >= request.StartDate && c.DateDocument <= request.EndDate)
                .AsNoTrackingWithIdentityResolution()
                .ToListAsync();

            return data.Adapt<List<ReportTaxViewModel>>();
        }

    }
}
