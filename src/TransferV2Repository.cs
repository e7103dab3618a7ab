/*
 * Builds data-grid and export queries over transfer delivery reports for one company.
 * GetTransferReports turns the grid's dateProcessed filters into arguments of a table-valued
 * function and hands the resulting SQL text to the grid query builder. GetTransferReportsV2 and
 * GetTransferReportSummaryXlsx both call the DataGrid_TransferRd stored procedure with Dapper
 * parameters. Both procedure callers expand status codes through the same grouping table and send
 * them as one comma-separated string. All queries run on the injected ValdaRiaDbContext.
 */
using Dapper;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using static Dapper.SqlMapper;

namespace valdaRia.Core.Data.Repository
{
    public class TransferV2Repository : ITransferV2Repository
    {
        /// <summary>
        /// A snapshot option, so AppSettings reflects the values bound for the current scope rather
        /// than those at startup.
        /// </summary>
        private readonly IOptionsSnapshot<AppSettings> appSettingsOption;
        protected AppSettings AppSettings => appSettingsOption.Value;

        protected readonly ValdaRiaDbContext DbContext;
        protected readonly SyncfusionDataAdapter<TransferDeliveryReport> syncfusionDataAdapter;
        public TransferV2Repository(ValdaRiaDbContext dbContext,
                                    IOptionsSnapshot<AppSettings> appSettingsOption
                                    )
        {
            this.DbContext = dbContext;
            this.syncfusionDataAdapter = new SyncfusionDataAdapter<TransferDeliveryReport>();
            this.appSettingsOption = appSettingsOption;
        }

        /// <summary>
        /// Each date bound has a default when the grid omits it: the start falls back to 1 January
        /// 2000 and the end to the current zoned time, so a grid with no date filter covers
        /// everything from 2000 onward.
        /// </summary>
        public Task<MuiDataGridResponse<TransferDeliveryReport>> GetTransferReports(string companyCode, MuiDataGridQueryOption queryOption)
        {
            var fromDateItem = queryOption.FilterModel.Items.Find(it => it.Field == "dateProcessed" && it.Operator == "onOrAfter");
            var fromDate = fromDateItem?.Value ?? new DateTime(2000, 1, 1);

            var toDateItem = queryOption.FilterModel.Items.Find(it => it.Field == "dateProcessed" && it.Operator == "onOrBefore");
            var toDate = toDateItem?.Value ?? ZonedDateTime.ZonedDateTimeHelper.Now;


            // Removes every dateProcessed filter from the caller's query object, whatever its
            // operator, so none is left for the SQL builder below. The date range reaches the
            // database only through the function arguments, and the caller sees the filter list
            // changed.
            queryOption.FilterModel.Items.RemoveAll(it => it.Field == "dateProcessed");

            // Dates are formatted to the day, so any time part of the filter values is dropped
            // before they enter the SQL text.
            string fromDateText = EscapeSqlLiteral($"{fromDate:yyyy-MM-dd}");
            string toDateText = EscapeSqlLiteral($"{toDate:yyyy-MM-dd}");

            // The fourth function argument is 1 only for company code SC03345, compared ignoring
            // case, and 0 for every other code. A null companyCode throws here when Equals is
            // called on it.
            string viewName = $"dbo.TransferDeliveryReport2('{EscapeSqlLiteral(companyCode)}','{fromDateText}', '{toDateText}', {(companyCode.Equals("SC03345", StringComparison.OrdinalIgnoreCase) ? 1 : 0)})";

            var sqlResult = queryOption.CreateSqlStatement<TransferDeliveryReport>(viewName, "dateStarted");


            return sqlResult.ToMuiDataGridResponseAsync<TransferDeliveryReport>(DbContext, queryOption);
        }

        /// <summary>
        /// Doubles each single quote, so O'Brien becomes O''Brien inside a quoted SQL literal. Null
        /// input returns null.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Unlike GetTransferReports, every value goes to the procedure as a named parameter. The
        /// optional ones are added only when the grid supplies them.
        /// </summary>
        public Task<MuiDataGridResponse<TransferDeliveryReportV2>> GetTransferReportsV2(string companyCode, MuiDataGridQueryOption query)
        {
            var sp = new DynamicParameters();

            sp.Add("@CompanyCode", companyCode);
            sp.Add("@Page", query.Page);
            sp.Add("@PageSize", query.PageSize);

            // Xử lý Sorting
            if (query.SortModel.Count > 0)
            {
                // Only the first sort entry is passed, and any further sort columns are ignored.
                sp.Add("@SortBy", query.SortModel[0].Field);
                sp.Add("@SortOrder", query.SortModel[0].Sort);
            }

            // Xử lý mảng (Array) như ISSUED, CANCELED, RECEIVED
            query.AddArrayFilterParameters(sp, new Dictionary<string, string>
            {
                { "productCode", "@ProductFilter" },
                { "documentType", "@TypeFilter" },
            });
            // Takes the first isAnyOf rdStatus filter and casts its value to a JArray. The cast
            // throws if the value holds any other type.
            var rdStatus = query.FilterModel.Items.Where(it => it.Field == "rdStatus" && it.Operator == "isAnyOf").Select(it => (JArray)it.Value).FirstOrDefault();

            if (rdStatus != null && rdStatus.Any())
            {
                // Each selectable status widens to a group of codes. Codes not in the map pass
                // through unchanged.
                var statusMap = new Dictionary<string, string[]>
                {
                    // ==========> Chờ phát hành
                    { "0", new[] { "4000" } },

                    // ==========> Chờ gửi
                    { "4001", new[] { "4001", "4002" }},
                    { "4002", new[] { "4001", "4002" }},

                    // ==========> Chờ NNT gửi
                    { "4003", new[] { "4003", "9999" }},
                    { "9999", new[] { "4003", "9999" }},

                    // ==========> Lỗi gửi
                    { "4009", new[] { "4009", "9990" }},
                    { "9990", new[] { "4009", "9990" }},

					// ==========> Lỗi gửi
					{ "4004", new[] { "4004", "4008", "9107", "9401",
									  "9100","9101","9102","9103","9104","9105","9106", "9201","9202","9203","9204"
					} }
				};
                var flatStatuses = new List<string>();

                foreach (var status in rdStatus)
                {
                    if (statusMap.TryGetValue(status.ToString(), out var mapped))
                        flatStatuses.AddRange(mapped);
                    else
                        flatStatuses.Add(status.ToString());
                }

                // Duplicates from overlapping groups are dropped. Choosing 4001 and 4002 gives
                // 4001,4002,4001,4002 before Distinct and "4001,4002" after it.
                var rdStatusCode = string.Join(",", flatStatuses.Distinct());
                sp.Add("@StatusFilter", rdStatusCode);
            }

            string? issueDateStart = query.FilterModel.Items.Where(it => it.Field == "issueDate" && it.Operator == "onOrAfter").FirstOrDefault()?.Value?.ToString();
            string? issueDateEnd = query.FilterModel.Items.Where(it => it.Field == "issueDate" && it.Operator == "onOrBefore").FirstOrDefault()?.Value?.ToString();
            // The date range is sent only when both ends are present. If only one bound is given,
            // it is ignored and the procedure receives no date parameters.
            if (!string.IsNullOrEmpty(issueDateStart) && !string.IsNullOrEmpty(issueDateEnd))
            {
                sp.Add("@DateStart", issueDateStart);
                sp.Add("@DateEnd", issueDateEnd);
            }
            
            // Xử lý Keyword Search
            if (query.FilterModel.QuickFilterValues.Length > 0)
            {
                // Only the first quick-filter value becomes the keyword.
                sp.Add("@Keyword", query.FilterModel.QuickFilterValues[0]);
            }

            return query.CreateProcedureStatement<TransferDeliveryReportV2>("[dbo].[DataGrid_TransferRd]", sp).ToMuiDataGridResponseAsync<TransferDeliveryReportV2>(DbContext, query);
        }

        /// <summary>
        /// Export counterpart of GetTransferReportsV2, reading every matching row at once. Returns
        /// null, not an empty list, when no company has this code.
        /// </summary>
        public async Task<List<TransferDeliveryReportV2>> GetTransferReportSummaryXlsx(string companyCode, ReportQueryXlsx request, CancellationToken cancellationToken = default)
        {
            var existedCompany = await DbContext.Companies
                  .FirstOrDefaultAsync(c => c.CompanyCode == companyCode, cancellationToken);

            if (existedCompany == null)
                return null;

            var sp = new DynamicParameters();
            sp.Add("@CompanyCode", companyCode);

            if (request.ProductCode?.Length > 0)
            {
                sp.Add("@ProductFilter", string.Join(",", request.ProductCode));
            }

            if (request.DocumentCode?.Length > 0)
            {
                sp.Add("@TypeFilter", string.Join(",", request.DocumentCode));
            }

            if (request.RdStatus?.Length > 0)
            {
                // Same grouping as in GetTransferReportsV2, applied here to plain strings instead
                // of JSON tokens.
                var statusMap = new Dictionary<string, string[]>
                {
                    // ==========> Chờ phát hành
                    { "0", new[] { "4000" } },

                    // ==========> Chờ gửi
                    { "4001", new[] { "4001", "4002" }},
                    { "4002", new[] { "4001", "4002" }},

                    // ==========> Chờ NNT gửi
                    { "4003", new[] { "4003", "9999" }},
                    { "9999", new[] { "4003", "9999" }},

                    // ==========> Lỗi gửi
                    { "4009", new[] { "4009", "9990" }},
                    { "9990", new[] { "4009", "9990" }},

					// ==========> Lỗi gửi
					{ "4004", new[] { "4004", "4008", "9107", "9401",
									  "9100","9101","9102","9103","9104","9105","9106", "9201","9202","9203","9204"
					} }
				};
                var flatStatuses = new List<string>();

                foreach (var status in request.RdStatus)
                {
                    if (statusMap.TryGetValue(status, out var mapped))
                        flatStatuses.AddRange(mapped);
                    else
                        flatStatuses.Add(status);
                }

                var rdStatusCode = string.Join(",", flatStatuses.Distinct());
                sp.Add("@StatusFilter", rdStatusCode);
            }
            // Unlike the grid path, both dates are always sent. A missing start falls back to the
            // company's creation date, and a missing end falls back to the current zoned time.
            var startDate = request.StartDate.HasValue ? request.StartDate.Value.ToString("yyyy-MM-dd"): existedCompany.DateCreated.ToString("yyyy-MM-dd");

            var endDate = request.EndDate.HasValue ? request.EndDate.Value.ToString("yyyy-MM-dd") : ZonedDateTime.ZonedDateTimeHelper.Now.ToString("yyyy-MM-dd");
            
            sp.Add("@DateStart", startDate);
            sp.Add("@DateEnd", endDate);

            // Page 0 with int.MaxValue as the page size is sent in place of grid paging.
            sp.Add("@Page", 0);
            sp.Add("@PageSize", int.MaxValue);

            // Xử lý Keyword Search
            if (!string.IsNullOrEmpty(request.Keyword))
            {
                sp.Add("@Keyword", request.Keyword);
            }
            // Only the first result set is read; any later sets the procedure returns are not
            // read, and disposing the grid reader releases them.
            using var gridReader = await DbContext.Database.GetDbConnection()
                                    .QueryMultipleAsync("[dbo].[DataGrid_TransferRd]", sp, commandType: CommandType.StoredProcedure);
            return gridReader.Read<TransferDeliveryReportV2>().ToList();
        }

    }
}
