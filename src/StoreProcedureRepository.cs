using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using valdaRia.Core.Domain.Interfaces;
using Dapper;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Domain.ViewModels.Dashboard;
using valdaRia.Domain.Core.Models;
using Exceptionless;
using Microsoft.EntityFrameworkCore;

namespace valdaRia.Core.Data.Repository
{
    /// <summary>
    /// Runs stored procedures through Dapper on the connection of the injected EF Core context.
    /// Every method shares that one connection, so calls on a single instance should not overlap.
    /// </summary>
    public class StoreProcedureRepository : IStoreProcedureRepository
    {
        /// <summary>
        /// A reference to the DbContext this object uses
        /// </summary>
        protected readonly ValdaRiaDbContext DbContext;

        public StoreProcedureRepository(ValdaRiaDbContext dbContext)
        {
            DbContext = dbContext;
        }

        public List<TransactionSummaryModel> TransactionSummary(string companyCode, int datePart, DateTime start, DateTime? end = null, string productCode = null)
        {
            // The EXECUTE text binds parameters by position. The order here must match the
            // procedure's parameter order, whatever the names are. A null end or productCode is
            // sent as a database null.
            return DbContext.Database.GetDbConnection().Query<TransactionSummaryModel>("EXECUTE [dbo].[Transactions_Summary] @companyCode, @datePart, @start, @end, @productCode",
                new { companyCode, datePart, start, end, productCode }).ToList();
        }

        public JobSummaryModel JobSummary(string companyCode, JobSummaryType type, DateTime start, DateTime? end = null, string productCode = null)
        {
            // A null is returned when the procedure yields no row. The enum type is sent to the
            // procedure as its numeric value.
            return DbContext.Database.GetDbConnection().Query<JobSummaryModel>("EXECUTE [dbo].[Job_Summary] @companyCode, @type, @start, @end, @productCode",
                new { companyCode, type, start, end, productCode }).FirstOrDefault();
        }

        public async Task FixIssueStatus(DateTime start, DateTime end)
        {
            // The scalar the procedure returns is discarded. Only completion matters to callers.
            await DbContext.Database.GetDbConnection().ExecuteScalarAsync<int>("EXECUTE [dbo].[Fix_Issue_Status] @start, @end",
                new { start, end });
        }

        public async Task UpdateReportDateDocumentByETaxNo(string companyCode, string eTaxNo)
        {
            // CompanyCode and ETaxNo are both passed as input-only string parameters to the
            // procedure, which is called by name.
            var parameters = new DynamicParameters();
            parameters.Add("CompanyCode", companyCode, DbType.String, ParameterDirection.Input);
            parameters.Add("ETaxNo", eTaxNo, DbType.String, ParameterDirection.Input);

            var command = new CommandDefinition(
                commandText: @"[dbo].[Update_ReportDateDocuments]",
                parameters: parameters,
                commandType: CommandType.StoredProcedure,
                flags: CommandFlags.Buffered);

            // Any rows the procedure returns are ignored, and the call is awaited only for its
            // side effect on report dates.
            await DbContext.Database.GetDbConnection().QueryAsync(command);
        }

        /// <summary>
        /// Gets the Dashboard_EmailCount result set via the Dapper ORM
        /// </summary>
        /// <param name="companyCode">The company code.</param>
        /// <param name="dateStart">The start date.</param>
        /// <param name="dateEnd">The end date.</param>
        /// <param name="dateField">The date field.</param>
        /// <param name="cancellationToken">Cancellation token for I/O operation.</param>
        /// <returns>An instance of the <see cref="List<DashboardDeliveryStatusCount>" /> class representing the result.</returns>
        public async Task<List<DashboardDeliveryStatusCount>> GetDashboardEmailCountAsync(
            string companyCode,
            DateTime dateStart,
            DateTime dateEnd,
            string dateField,
            CancellationToken cancellationToken)
        {
            var parameters = new DynamicParameters();
            parameters.Add("companyCode", companyCode, DbType.String);
            // DateTime2 keeps the full precision of the .NET value. The range bounds are passed
            // through unchanged, so whether they are inclusive is up to the procedure.
            parameters.Add("dateStart", dateStart, DbType.DateTime2);
            parameters.Add("dateEnd", dateEnd, DbType.DateTime2);
            // dateField is passed as a plain string value and is not validated here. The procedure
            // decides which date column it selects.
            parameters.Add("dateField", dateField, DbType.String);

            var command = new CommandDefinition(
                commandText: @"[dbo].[Dashboard_EmailCount]",
                parameters: parameters,
                commandType: CommandType.StoredProcedure,
                flags: CommandFlags.Buffered,
                cancellationToken: cancellationToken);

            // The connection belongs to the DbContext and is not disposed here. Dapper opens a
            // closed connection for the call and closes it again afterwards.
            var connection = DbContext.Database.GetDbConnection();
            var result = await connection.QueryAsync<DashboardDeliveryStatusCount>(command);

            return result.ToList();
        }

        /// <summary>
        /// Gets the Dashboard_SmsCount result set via the Dapper ORM
        /// </summary>
        /// <param name="companyCode">The company code.</param>
        /// <param name="dateStart">The start date.</param>
        /// <param name="dateEnd">The end date.</param>
        /// <param name="dateField">The date field.</param>
        /// <param name="cancellationToken">Cancellation token for I/O operation.</param>
        /// <returns>An instance of the <see cref="List<DashboardDeliveryStatusCount>" /> class representing the result.</returns>
        public async Task<List<DashboardDeliveryStatusCount>> GetDashboardSmsCountAsync(
            string companyCode,
            DateTime dateStart,
            DateTime dateEnd,
            string dateField,
            CancellationToken cancellationToken)
        {
            var parameters = new DynamicParameters();
            parameters.Add("companyCode", companyCode, DbType.String);
            parameters.Add("dateStart", dateStart, DbType.DateTime2);
            parameters.Add("dateEnd", dateEnd, DbType.DateTime2);
            parameters.Add("dateField", dateField, DbType.String);

            var command = new CommandDefinition(
                commandText: @"[dbo].[Dashboard_SmsCount]",
                parameters: parameters,
                commandType: CommandType.StoredProcedure,
                flags: CommandFlags.Buffered,
                cancellationToken: cancellationToken);

            var connection = DbContext.Database.GetDbConnection();
            var result = await connection.QueryAsync<DashboardDeliveryStatusCount>(command);

            return result.ToList();
        }

        /// <summary>
        /// Gets the Dashboard_Metrics result set via the Dapper ORM
        /// </summary>
        /// <param name="companyCode">The company code.</param>
        /// <param name="dateStart">The start date.</param>
        /// <param name="dateEnd">The end date.</param>
        /// <param name="dateField">The date field.</param>
        /// <param name="cancellationToken">Cancellation token for I/O operation.</param>
        /// <returns>An instance of the <see cref="DashboardMetric" /> class representing the result.</returns>
        public async Task<DashboardMetric> GetDashboardMetricAsync(
            string companyCode,
            DateTime dateStart,
            DateTime dateEnd,
            string dateField,
            CancellationToken cancellationToken)
        {
            var parameters = new DynamicParameters();
            parameters.Add("companyCode", companyCode, DbType.String);
            parameters.Add("dateStart", dateStart, DbType.DateTime2);
            parameters.Add("dateEnd", dateEnd, DbType.DateTime2);
            parameters.Add("dateField", dateField, DbType.String);

            var command = new CommandDefinition(
                commandText: @"[dbo].[Dashboard_Metrics]",
                parameters: parameters,
                commandType: CommandType.StoredProcedure,
                flags: CommandFlags.Buffered,
                cancellationToken: cancellationToken);

            var connection = DbContext.Database.GetDbConnection();
            var result = await connection.QueryAsync<DashboardMetric>(command);

            // A null is returned when the procedure yields no metrics row.
            return result.FirstOrDefault();
        }

        /// <summary>
        /// Gets the Dashboard_TransferRD result set via the Dapper ORM
        /// </summary>
        /// <param name="companyCode">The company code.</param>
        /// <param name="dateStart">The start date.</param>
        /// <param name="dateEnd">The end date.</param>
        /// <param name="dateField">The date field.</param>
        /// <param name="cancellationToken">Cancellation token for I/O operation.</param>
        /// <returns>An instance of the <see cref="List<DashboardDeliveryStatusCount>" /> class representing the result.</returns>
        public async Task<List<DashboardDeliveryStatusCount>> GetDashboardTransferRdAsync(
            string companyCode,
            DateTime dateStart,
            DateTime dateEnd,
            string dateField,
            CancellationToken cancellationToken)
        {
            var parameters = new DynamicParameters();
            parameters.Add("companyCode", companyCode, DbType.String);
            parameters.Add("dateStart", dateStart, DbType.DateTime2);
            parameters.Add("dateEnd", dateEnd, DbType.DateTime2);
            parameters.Add("dateField", dateField, DbType.String);

            var command = new CommandDefinition(
                commandText: @"[dbo].[Dashboard_TransferRD]",
                parameters: parameters,
                commandType: CommandType.StoredProcedure,
                flags: CommandFlags.Buffered,
                cancellationToken: cancellationToken);

            var connection = DbContext.Database.GetDbConnection();
            var result = await connection.QueryAsync<DashboardDeliveryStatusCount>(command);

            return result.ToList();
        }

        /// <summary>
        /// Gets the Dashboard_Transaction result set via the Dapper ORM
        /// </summary>
        /// <param name="companyCode">The company code.</param>
        /// <param name="year">The year.</param>
        /// <param name="types">The types.</param>
        /// <param name="dateField">The date field.</param>
        /// <param name="cancellationToken">Cancellation token for I/O operation.</param>
        /// <returns>An instance of the <see cref="List<DashboardTransaction>" /> class representing the result.</returns>
        public async Task<List<DashboardTransaction>> GetDashboardTransactionsAsync(
            string companyCode,
            int year,
            string types,
            string dateField,
            CancellationToken cancellationToken)
        {
            // Null, empty or whitespace types are sent as a database null, so an empty string
            // never reaches the procedure.
            if (string.IsNullOrWhiteSpace(types))
                types = null;

            var parameters = new DynamicParameters();
            parameters.Add("companyCode", companyCode, DbType.String);
            parameters.Add("year", year, DbType.Int32);
            parameters.Add("types", types, DbType.String);
            parameters.Add("dateField", dateField, DbType.String);

            var command = new CommandDefinition(
                commandText: @"[dbo].[Dashboard_Transaction]",
                parameters: parameters,
                commandType: CommandType.StoredProcedure,
                flags: CommandFlags.Buffered,
                cancellationToken: cancellationToken);

            var connection = DbContext.Database.GetDbConnection();
            var result = await connection.QueryAsync<DashboardTransaction>(command);

            return result.ToList();
        }

        /// <summary>
        /// Gets the report_jobtaskdetail_withcancelhistories result set via the Dapper ORM
        /// </summary>
        /// <param name="companyCode">The company code.</param>
        /// <param name="dateStart">The start date.</param>
        /// <param name="dateEnd">The end date.</param>
        /// <param name="cancellation">Cancellation token for I/O operation.</param>
        /// <returns>An instance of the <see cref="List<ReportJobTaskDetailWithCancelHistory>" /> class representing the result.</returns>
        public async Task<List<ReportJobTaskDetailWithCancelHistory>> GetReportJobTaskDetailWithCancelHistoriesAsync(
            string companyCode,
            DateTime dateStart,
            DateTime dateEnd,
            CancellationToken cancellation = default)
        {
            var parameters = new DynamicParameters();
            parameters.Add("companyCode", companyCode, DbType.String);
            // This procedure names its date parameters start and end, not dateStart and dateEnd as
            // the dashboard procedures do.
            parameters.Add("start", dateStart, DbType.DateTime2);
            parameters.Add("end", dateEnd, DbType.DateTime2);

            var command = new CommandDefinition(
                commandText: @"[dbo].[Report_JobTaskDetail_WithCancelHistory]",
                parameters: parameters,
                commandType: CommandType.StoredProcedure,
                flags: CommandFlags.Buffered,
                cancellationToken: cancellation);

            var connection = DbContext.Database.GetDbConnection();
            var result = await connection.QueryAsync<ReportJobTaskDetailWithCancelHistory>(command);

            return result.ToList();
        }

        public async Task<List<ReportJobTaskDaily>> DataGridDailyReport(string companyCode, string productCode, DateTime dateStart, DateTime dateEnd
            , string templateNo = null, int? page = null, int? pageSize = null, string documentType = null, CancellationToken cancellationToken = default)
        {
            try
            {

                var parameters = new DynamicParameters();
                parameters.Add("@CompanyCode", companyCode, DbType.String);
                parameters.Add("@DateStart", dateStart, DbType.DateTime2);
                parameters.Add("@DateEnd", dateEnd, DbType.DateTime2);
                // Paging is sent only when both page and pageSize have values. With either one
                // missing, neither is passed, and the procedure falls back to its own defaults.
                if (page.HasValue && pageSize.HasValue)
                {
                    parameters.Add("@Page", page, DbType.Int32);
                    parameters.Add("@PageSize", pageSize, DbType.Int32);
                }

                // Null, empty or whitespace filters are left out entirely rather than sent as
                // empty strings, so the procedure applies its default for each missing filter.
                if (!string.IsNullOrWhiteSpace(productCode))
                {
                    parameters.Add("@ProductCode", productCode, DbType.String);
                }
                if (!string.IsNullOrWhiteSpace(templateNo))
                {
                    parameters.Add("@TemplateNo", templateNo, DbType.String);
                }
                if (!string.IsNullOrWhiteSpace(documentType))
                {
                    parameters.Add("@DocumentType", documentType, DbType.String);
                }


                // NoCache keeps Dapper from caching this command's identity. The parameter set
                // changes from call to call, because optional parameters are added only when
                // supplied.
                var command = new CommandDefinition(
                    commandText: @"[dbo].[DataGrid_DailyReport]",
                    parameters: parameters,
                    commandType: CommandType.StoredProcedure,
                    flags: CommandFlags.NoCache,
                    cancellationToken: cancellationToken);

                var connection = DbContext.Database.GetDbConnection();
                // The procedure may return more than one result set, but only the first is read as
                // report rows. Any later sets are left unread and released with the grid reader.
                using var gridReader = await connection.QueryMultipleAsync(command);
                // Passing true buffers the whole first set into memory before ToList runs, so the
                // rows stay usable after the reader moves on.
                return gridReader.Read<ReportJobTaskDaily>(true).ToList();
            }
            catch (Exception ex)
            {
                // The call arguments are attached to the error report so the failing date range
                // and filters can be reproduced.
                ex.ToExceptionless().AddObject(new
                {
                    companyCode,
                    productCode,
                    dateStart,
                    dateEnd,
                    templateNo,
                    page,
                    pageSize,
                    documentType
                }).AddTags("DataGrid_DailyReport").Submit();
                // Failures are reported to Exceptionless and the method then returns null, not an
                // empty list. Callers must check for null before using the result, because no
                // exception reaches them.
                return default;
            }

        }



    }
}
