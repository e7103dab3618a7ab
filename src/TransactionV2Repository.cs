/*
 * Counts a company's transactions over a date range in one of two ways. The first runs a data grid
 * stored procedure through Dapper and tallies the status group of every returned row into a DTO.
 * The second counts completed job task details through EF Core. Grid-based counts first turn the
 * grid query into a day range, product and document type lists, and a keyword, and they return
 * null when either date bound is missing or unparseable. The one EF context supplies both the LINQ
 * set and the raw connection that Dapper runs on.
 */
using Dapper;
using valdaRia.Core.Domain.Core.Dtos;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using System.Globalization;

namespace valdaRia.Core.Data.Repository
{
    public class TransactionV2Repository : ITransactionV2Repository
    {
        protected readonly ValdaRiaDbContext DbContext;

        public TransactionV2Repository(
            ValdaRiaDbContext dbContext)
        {
            DbContext = dbContext;
        }

        public async Task<TransactionCountDto?> GetDocumentByEmailCount(
            string companyCode,
            MuiDataGridQueryOption query,
            CancellationToken cancellationToken)
        {
            // The filter items must use this field name with both an onOrAfter item and an
            // onOrBefore item, or the whole count is null.
            var parsedDate = ParseStringToDate(query, "dateStart");
            if (parsedDate == null) return null;

            var productCodes = GetFilterValues(query, "productCode");
            var documentTypes = GetFilterValues(query, "documentType");
            var keyword = GetKeyword(query);

            // The sort column only shapes the procedure call, because every row is fetched and
            // only tallied, so ordering cannot change the counts.
            return await GetMessageCountByStatusGroup(
                "[dbo].[DataGrid_Email]",
                "dateStart",
                companyCode,
                parsedDate.Value.start,
                parsedDate.Value.end,
                productCodes,
                documentTypes,
                keyword,
                cancellationToken);
        }

        public async Task<TransactionCountDto?> GetDocumentBySmsCount(
            string companyCode,
            MuiDataGridQueryOption query,
            CancellationToken cancellationToken)
        {
            var parsedDate = ParseStringToDate(query, "dateStart");
            if (parsedDate == null) return null;

            var productCodes = GetFilterValues(query, "productCode");
            var documentTypes = GetFilterValues(query, "documentType");
            var keyword = GetKeyword(query);

            return await GetMessageCountByStatusGroup(
                "[dbo].[DataGrid_Sms]",
                "dateStart",
                companyCode,
                parsedDate.Value.start,
                parsedDate.Value.end,
                productCodes,
                documentTypes,
                keyword,
                cancellationToken);
        }

        public async Task<TransactionRdStatusCountDto?> GetDocumentByRdStatusCount(
            string companyCode,
            MuiDataGridQueryOption query,
            CancellationToken cancellationToken)
        {
            // The RD grid filters and sorts on issue date rather than on the send date used by the
            // email and SMS counts.
            var parsedDate = ParseStringToDate(query, "issueDate");
            if (parsedDate == null) return null;

            var productCodes = GetFilterValues(query, "productCode");
            var documentTypes = GetFilterValues(query, "documentType");
            var keyword = GetKeyword(query);

            var statusGroups = await ExecuteStatusGroupsFromProcedure(
                "[dbo].[DataGrid_TransferRD]",
                "issueDate",
                companyCode,
                parsedDate.Value.start,
                parsedDate.Value.end,
                productCodes,
                documentTypes,
                keyword,
                cancellationToken);

            // Rows are tallied by status group: 5 for scheduled, 4 for pending, 1 for success, 2
            // for rejected and 3 for cancel. Any other group value, such as 0, lands in no field.
            return new TransactionRdStatusCountDto
            {
                Scheduled = statusGroups.Count(x => x == 5),
                Pending = statusGroups.Count(x => x == 4),
                Success = statusGroups.Count(x => x == 1),
                Rejected = statusGroups.Count(x => x == 2),
                Cancel = statusGroups.Count(x => x == 3)
            };
        }

        public async Task<int> GetTransactionCountByCompany(
            string companyCode,
            string dateStart,
            string dateEnd,
            CancellationToken cancellationToken)
        {
            // Unlike the grid overload, this parses with the current culture, and it returns 0
            // rather than null when either date is bad.
            var parsedDate = ParseStringToDate(dateStart, dateEnd);
            if (parsedDate == null) return 0;

            // Only completed rows count, in the half-open range from the start day's midnight up
            // to the midnight after the end day.
            var totalTransaction = await DbContext.JobTaskDetails
                .Where(jtd => jtd.CompanyCode == companyCode
                           && jtd.StatusId == (int)JobStatus.Completed
                           && jtd.DateCreated >= parsedDate.Value.start
                           && jtd.DateCreated < parsedDate.Value.end)
                .CountAsync(cancellationToken);

            return totalTransaction;
        }

        private static (DateTime start, DateTime end)? ParseStringToDate(string dateStart, string dateEnd)
        {
            // A successful parse that yields DateTime.MinValue is treated as missing, just like a
            // failed parse.
            if (!DateTime.TryParse(dateStart, out var start) || start == DateTime.MinValue)
                return null;

            if (!DateTime.TryParse(dateEnd, out var end) || end == DateTime.MinValue)
                return null;

            var startOfDay = start.Date;
            // Time of day is dropped and the end is pushed to the next midnight, so an end of
            // 14:30 still covers that whole day.
            var endExclusive = end.Date.AddDays(1);

            return (startOfDay, endExclusive);
        }

        private static (DateTime start, DateTime end)? ParseStringToDate(MuiDataGridQueryOption query, string dateField)
        {
            // Only the first item for each operator is read, and any later duplicate items are
            // ignored.
            var dateStartStr = query?.FilterModel?.Items
                ?.FirstOrDefault(it => it.Field == dateField && it.Operator == "onOrAfter")
                ?.Value?.ToString();

            var dateEndStr = query?.FilterModel?.Items
                ?.FirstOrDefault(it => it.Field == dateField && it.Operator == "onOrBefore")
                ?.Value?.ToString();

            if (string.IsNullOrWhiteSpace(dateStartStr) || string.IsNullOrWhiteSpace(dateEndStr))
            {
                return null;
            }

            // Parsing uses the invariant culture, so the result does not depend on the server
            // locale.
            if (!DateTime.TryParse(dateStartStr, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateStart) || dateStart == DateTime.MinValue)
            {
                return null;
            }

            if (!DateTime.TryParse(dateEndStr, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateEnd) || dateEnd == DateTime.MinValue)
            {
                return null;
            }

            var start = dateStart.Date;
            var end = dateEnd.Date.AddDays(1);

            return (start, end);
        }

        /// <summary>
        /// Only isAnyOf items whose value is a JSON array contribute. Their elements are flattened,
        /// and blanks and duplicates are dropped. For example, items ["A","A",""] and ["B"] give
        /// ["A","B"]. An empty result becomes null so that callers leave the parameter off.
        /// </summary>
        private static List<string>? GetFilterValues(MuiDataGridQueryOption query, string field)
        {
            if (query?.FilterModel?.Items == null)
                return null;

            var values = query.FilterModel.Items
                .Where(it => it.Field == field
                          && it.Operator == "isAnyOf"
                          && it.Value is JArray)
                .SelectMany(it => ((JArray)it.Value)
                    .Select(v => v?.ToString()))
                .Where(v => !string.IsNullOrWhiteSpace(v))
                .Distinct()
                .ToList();

            return values.Count > 0 ? values : null;
        }

        private async Task<TransactionCountDto> GetMessageCountByStatusGroup(
            string procedure,
            string sortBy,
            string companyCode,
            DateTime start,
            DateTime end,
            List<string>? productCodes,
            List<string>? documentTypes,
            string? keyword,
            CancellationToken cancellationToken)
        {
            var statusGroups = await ExecuteStatusGroupsFromProcedure(
                procedure,
                sortBy,
                companyCode,
                start,
                end,
                productCodes,
                documentTypes,
                keyword,
                cancellationToken);

            // Total excludes only cancelled rows, so it also counts group values mapped to no
            // field. For example, groups [0,1,1,3,7] give Queuing 1, Success 2, Cancel 1 and Total
            // 4.
            return new TransactionCountDto
            {
                Queuing = statusGroups.Count(x => x == 0),
                Error = statusGroups.Count(x => x == 2),
                Cancel = statusGroups.Count(x => x == 3),
                Success = statusGroups.Count(x => x == 1),
                Total = statusGroups.Count(x => x != 3)
            };
        }

        /// <summary>
        /// Returns the StatusGroup column of every row in the procedure's first result set, one
        /// entry per row, in the order the procedure returns them.
        /// </summary>
        private async Task<List<int>> ExecuteStatusGroupsFromProcedure(
            string procedure,
            string sortBy,
            string companyCode,
            DateTime start,
            DateTime end,
            List<string>? productCodes,
            List<string>? documentTypes,
            string? keyword,
            CancellationToken cancellationToken)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@CompanyCode", companyCode);
            // Page 0 with a page size of int.MaxValue asks for all matching rows in one page. The
            // counts are only complete because of this.
            parameters.Add("@Page", 0);
            parameters.Add("@PageSize", int.MaxValue);
            parameters.Add("@SortBy", sortBy);
            parameters.Add("@SortOrder", "DESC");
            parameters.Add("@DateStart", start);
            // The exclusive end is turned into an inclusive bound by subtracting one tick. A
            // next-day midnight becomes 23:59:59.9999999 of the requested end day.
            parameters.Add("@DateEnd", end.AddTicks(-1));

            // Filters are passed as comma-joined strings and left off entirely when empty or null.
            if (productCodes?.Count > 0)
            {
                parameters.Add("@ProductFilter", string.Join(",", productCodes));
            }

            if (documentTypes?.Count > 0)
            {
                parameters.Add("@TypeFilter", string.Join(",", documentTypes));
            }

            if (!string.IsNullOrWhiteSpace(keyword))
            {
                parameters.Add("@Keyword", keyword);
            }

            var command = new CommandDefinition(
                procedure,
                parameters,
                commandType: System.Data.CommandType.StoredProcedure,
                flags: CommandFlags.Buffered,
                cancellationToken: cancellationToken);

            // Dapper opens the context's connection if it is closed. Disposing the grid reader
            // does not dispose the connection, which the context owns. Only the first result set
            // is read.
            using var reader = await DbContext.Database.GetDbConnection().QueryMultipleAsync(command);

            return reader.Read<StatusGroupRow>(buffered: true)
                .Select(x => x.StatusGroup)
                .ToList();
        }

        private static string? GetKeyword(MuiDataGridQueryOption query)
        {
            // Only the first non-blank quick filter value is used, and any further words are
            // ignored.
            var keyword = query?.FilterModel?.QuickFilterValues?.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v));

            return !string.IsNullOrWhiteSpace(keyword) ? keyword : null;
        }

        /// <summary>
        /// Dapper maps the procedure's StatusGroup column onto this property by name.
        /// </summary>
        private class StatusGroupRow
        {
            public int StatusGroup { get; set; }
        }
    }
}
