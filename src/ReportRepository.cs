/*
 * Serves the VAT report grids. Each paged method has SyncfusionDataAdapter build SQL over a view
 * or table function, runs it with Dapper on the context's own connection, and wraps the rows, a
 * total count and the paging in ListWithIndexOf. The built statements are used as a set of three:
 * rows, count and property summaries. A single report header is read through Entity Framework
 * instead.
 */
using AutoMapper;
using Dapper;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Threading.Tasks;

namespace valdaRia.Core.Data.Repository
{
    public class ReportRepository : IReportRepository
    {
        /// <summary>
        /// Provides both the EF set and the raw connection that Dapper queries.
        /// </summary>
        private readonly ValdaRiaDbContext dbContext;

        public ReportRepository(ValdaRiaDbContext dbContext,
            IMapper mapper)
        {
            this.dbContext = dbContext;
        }

        public async Task<ListWithIndexOf<ReportVatSummary>> GetReportVatSummaries(string companyCode, SyncfusionDataAdapterRequest adapterRequest)
        {
            SyncfusionDataAdapter<ReportVatSummary> dataAdapter = new SyncfusionDataAdapter<ReportVatSummary>();
            // Paging records the request's Take and Skip for the result.
            PagingViewModel paging = new PagingViewModel(adapterRequest.Take, adapterRequest.Skip, null);
            // The fixed filter ties every query to the company through a placeholder whose value
            // is added after the build.
            var sqlStatement = dataAdapter.CreateSqlStatement("dbo.vwReportVats",
                                                              adapterRequest,
                                                              out DynamicParameters parameters,
                                                              "*",
                                                              "CompanyCode = @reportCompanyCode");
            // The builder may return null parameters; a fresh set lets the company code still be
            // added.
            parameters ??= new DynamicParameters();
            parameters.Add("reportCompanyCode", companyCode);

            var results = await dbContext.Database.GetDbConnection().QueryAsync<ReportVatSummary>(sqlStatement[0], parameters);

            var count = 0;
            // With counts requested, a separate query counts all matching rows; otherwise the
            // count is only the rows returned. Example: a page of 20 out of 135 matches gives 135
            // in the first case and 20 in the second.
            if (adapterRequest.RequiresCounts)
            {
                count = await dbContext.Database.GetDbConnection().QueryFirstOrDefaultAsync<int>(sqlStatement[1], parameters);
            }
            else
            {
                count = results.Count();
            }
                                                      
            var idataResult = new ListWithIndexOf<ReportVatSummary>(results, count, paging);

            // Summary rows are fetched only when the request names properties to summarise.
            if (!string.IsNullOrEmpty(adapterRequest.IncludePropertySummary))
            {
                idataResult.PropertySummaries = await dbContext.Database.GetDbConnection().QueryAsync<PropertySummaryModel>(sqlStatement[2], parameters);
            }

            return idataResult;
        }

        public async Task<ListWithIndexOf<ReportVatDetail>> GetReportVatDetail(string companyCode, string jobOrderNo, SyncfusionDataAdapterRequest adapterRequest)
        {
            SyncfusionDataAdapter<ReportVatDetail> dataAdapter = new SyncfusionDataAdapter<ReportVatDetail>();
            PagingViewModel paging = new PagingViewModel(adapterRequest.Take, adapterRequest.Skip, null);
            // The source is a table function whose arguments are the two placeholders, so both
            // values are added after the build; no extra filter is given.
            var sqlStatement = dataAdapter.CreateSqlStatement("dbo.ReportVatDetails(@reportCompanyCode, @reportJobOrderNo)",
                                                              adapterRequest,
                                                              out DynamicParameters parameters,
                                                              "*",
                                                              "");
            parameters ??= new DynamicParameters();
            parameters.Add("reportCompanyCode", companyCode);
            parameters.Add("reportJobOrderNo", jobOrderNo);

            var results = await dbContext.Database.GetDbConnection().QueryAsync<ReportVatDetail>(sqlStatement[0], parameters);

            var count = 0;
            if (adapterRequest.RequiresCounts)
            {
                count = await dbContext.Database.GetDbConnection().QueryFirstOrDefaultAsync<int>(sqlStatement[1], parameters);
            }
            else
            {
                count = results.Count();
            }
                                                      
            var idataResult = new ListWithIndexOf<ReportVatDetail>(results, count, paging);

            if (!string.IsNullOrEmpty(adapterRequest.IncludePropertySummary))
            {
                idataResult.PropertySummaries = await dbContext.Database.GetDbConnection().QueryAsync<PropertySummaryModel>(sqlStatement[2], parameters);
            }

            return idataResult;
        }

        public Task<ReportVat> GetReportVatSummary(string companyCode,
                                                   string jobOrderNo)
        {
            // Untracked lookup of the stored summary row for one job order; null when it does not
            // exist.
            return dbContext.ReportVats.AsNoTracking()
                                            .FirstOrDefaultAsync(w => w.CompanyCode == companyCode
                                                                   && w.JobOrderNo == jobOrderNo);
        }
    }
}
