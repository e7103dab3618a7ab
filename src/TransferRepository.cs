/*
 * Serves the paged transfer delivery report for a company, builds sample report rows for a page
 * range, and obtains a new conversation id from the database. Report reads pass a data-adapter
 * request to the Syncfusion adapter, which turns it into SQL statements over
 * dbo.TransferDeliveryReport. The page, count and optional summary queries then run with Dapper on
 * the EF Core context's connection. The conversation id comes back through a stored procedure
 * output parameter, inside a transaction committed on that same connection.
 */
using Dapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using valdaRia.Core.Domain;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using static Dapper.SqlMapper;
using ZonedDateTime;

namespace valdaRia.Core.Data.Repository
{
    public class TransferRepository : valdaRia.Core.Domain.Interfaces.ITransferRepository
    {
        /// <summary>
        /// Options are read through the AppSettings property at each use, so GenerateConversationId
        /// sees the snapshot value for the current scope.
        /// </summary>
        private readonly IOptionsSnapshot<AppSettings> appSettingsOption;
        protected readonly valdaRia.Domain.Core.Models.ValdaRiaDbContext DbContext;
        /// <summary>
        /// Created in the constructor and used by the adapter-request overload to build its SQL
        /// statements.
        /// </summary>
        protected readonly SyncfusionDataAdapter<TransferDeliveryReport> syncfusionDataAdapter;

        protected AppSettings AppSettings
        {
            get { return appSettingsOption.Value; }
        }

        public TransferRepository(valdaRia.Domain.Core.Models.ValdaRiaDbContext dbContext, IOptionsSnapshot<AppSettings> appSettingsOption)
        {
            DbContext = dbContext;
            syncfusionDataAdapter = new SyncfusionDataAdapter<TransferDeliveryReport>();
            this.appSettingsOption = appSettingsOption;
        }

        public Task<ListWithIndexOf<TransferDeliveryReport>> GetTransferReports(string companyCode, PagingViewModel paging)
        {
            // The company's page as the adapter overload reads it, with the total row count.
            return GetTransferReports(companyCode, new valdaRia.Domain.Core.ViewModels.SyncfusionDataAdapterRequest { Skip = paging.Skip, Take = paging.Take, RequiresCounts = true });
        }

        public async Task<ListWithIndexOf<TransferDeliveryReport>> GetTransferReports(string companyCode, valdaRia.Domain.Core.ViewModels.SyncfusionDataAdapterRequest adapterRequest)
        {
            // PagingViewModel takes Take before Skip. Here it only feeds the returned list, not
            // the SQL.
            PagingViewModel paging = new PagingViewModel(adapterRequest.Take, adapterRequest.Skip);
            //<= Get Where ,Datacount, Sum=>
            var statements = syncfusionDataAdapter.CreateSqlStatement("dbo.TransferDeliveryReport(@companyCode)", adapterRequest, out var parameters);
            parameters.AddDynamicParams(new { companyCode = companyCode });

            var result = await DbContext.Database.GetDbConnection().QueryAsync<TransferDeliveryReport>(statements[0], parameters);
            int count;
            // Without a count request, count is just the number of rows on this page. Example: 20
            // rows fetched out of 500 matches gives 20, not 500.
            if (adapterRequest.RequiresCounts)
            {
                count = await DbContext.Database.GetDbConnection().QueryFirstOrDefaultAsync<int>(statements[1], parameters);
            }
            else
            {
                count = result.Count();
            }
            var results = new ListWithIndexOf<TransferDeliveryReport>(result, count, paging);

            //<= Summarize Fields=>
            if (!string.IsNullOrEmpty(adapterRequest.IncludePropertySummary))
            {
                results.PropertySummaries = await DbContext.Database.GetDbConnection().QueryAsync<PropertySummaryModel>(statements[2], parameters);
            }

            return results;
        }

        /// <summary>
        /// Builds rows for indices Skip through Skip+Take-1, stopping before max. Example: Skip 10,
        /// Take 5, max 12 gives Doc011 and Doc012. A Skip at or past max gives an empty list.
        /// </summary>
        public static List<TransferDeliveryReport> MockTransferDelivery(PagingViewModel paging, int max)
        {
            var items = new List<TransferDeliveryReport>();
            for (var i = paging.Skip; i < ((paging.Skip + paging.Take)); i++)
            {
                if (i >= max) { break; }
                items.Add(new TransferDeliveryReport
                {
                    Channel = "Service Provider",
                    ConversationId = "T",
                    DateIssued = ZonedDateTimeHelper.Now,
                    DateProcessed = ZonedDateTimeHelper.Now,
                    DateStarted = ZonedDateTimeHelper.Now,
                    DocumentNo = "Doc" + (i + 1).ToString().PadLeft(3, '0'),
                    DocumentType = "Type",
                    JobOrderNo = "J",
                    StatusId = (int)TransferRdStatus.Signed
                });
            }
            return items;
        }

        public string GenerateConversationId(string taxId)
        {
            var connection = DbContext.Database.GetDbConnection();

            // The connection belongs to the context and may already be open. BeginTransaction
            // needs an open connection, so it is opened only when closed.
            if (connection.State == ConnectionState.Closed) connection.Open();

            using (var trans = connection.BeginTransaction())
            {
                var param = new DynamicParameters();
                // The sizes cap each input: Env at 128 characters, Mode at one character, TaxId at
                // 13.
                param.Add("Env", AppSettings.Environment, DbType.String, ParameterDirection.Input, 128);
                param.Add("Mode", "3", DbType.String, ParameterDirection.Input, 1, 0);
                param.Add("TaxId", taxId, DbType.String, ParameterDirection.Input, 13);
                param.Add("ConversationId", null, DbType.String, ParameterDirection.Output, 50, 0);
                // The scalar result is discarded. The id is read from the output parameter after
                // the commit.
                connection.ExecuteScalar<int>("[dbo].[Conversation_Add] @Env, @Mode, @TaxId, @ConversationId OUTPUT", param, trans);
                trans.Commit();
                return param.Get<string>("@ConversationId");
            }
        }
    }
}
