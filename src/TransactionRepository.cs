/*
 * Reads transaction counts through the Report_TransactionCount stored procedure, using Dapper on
 * the connection of the injected EF Core context. It then folds the returned rows, grouped by
 * delivery method, into job, email and SMS totals. Both methods call the same procedure and map
 * its rows the same way. One passes a date range and client, the other a company code.
 */
using Dapper;
using valdaRia.Core.Domain;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;
using Microsoft.EntityFrameworkCore;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace valdaRia.Core.Data.Repository
{
    public class TransactionRepository : ITransactionRepository
    {
        protected readonly valdaRia.Domain.Core.Models.ValdaRiaDbContext DbContext;
        public TransactionRepository(valdaRia.Domain.Core.Models.ValdaRiaDbContext context)
        {
            DbContext = context;
        }

        public async Task<valdaRia.Domain.Core.ViewModels.ReportTransactionViewModel> GetTransactionCountAsync(valdaRia.Domain.Core.ViewModels.TransactionReportRequestModel model)
        {

            // Parameter names must match the stored procedure's. The request's dates and client id
            // are passed through unchanged and echoed back in the view model.
            var queryParams = new DynamicParameters();
            queryParams.Add("@StartDate", model.StartDate);
            queryParams.Add("@EndDate", model.EndDate);
            queryParams.Add("@ClientId", model.ClientId);

            //Use Dapper and mapping to DTO model
            var db = DbContext.Database.GetDbConnection();
            var result = await db.QueryAsync<valdaRia.Domain.Core.Models.Report_TransactionCountResult>("[dbo].[Report_TransactionCount]", queryParams, commandType: CommandType.StoredProcedure);
            //Mapping from result to view model
            const int deliveryBothMethods = 3;
            // Each row carries a DeliveryMethod and a Count, and method 3 counts toward both email
            // and SMS. Example: rows (1,5), (2,3), (3,2) give JobQty 10, EmailQty 7 and SmsQty 5.
            // With no rows every total is 0, because Sum over an empty sequence is 0.
            return new valdaRia.Domain.Core.ViewModels.ReportTransactionViewModel
            {
                ClientId = model.ClientId,
                StartDate = model.StartDate,
                EndDate = model.EndDate,
                JobQty = result.Sum(it => it.Count),
                EmailQty = result.Where(it => it.DeliveryMethod == 1 || it.DeliveryMethod == deliveryBothMethods).Sum(it => it.Count),
                SmsQty = result.Where(it => it.DeliveryMethod == 2 || it.DeliveryMethod == deliveryBothMethods).Sum(it => it.Count),
            };
        }

        public async Task<CompanyTransactionViewModel> GetTransactionCountByCompanyCodeAsync(string companyCode)
        {

            var queryParams = new DynamicParameters();
            // Only @CompanyCode is sent here. The code is copied into the view model as it was
            // given.
            queryParams.Add("@CompanyCode", companyCode);
            //Use Dapper and mapping to DTO model
            var db = DbContext.Database.GetDbConnection();
            var result = await db.QueryAsync<valdaRia.Domain.Core.Models.Report_TransactionCountResult>("[dbo].[Report_TransactionCount]", queryParams, commandType: CommandType.StoredProcedure);
            //Mapping from result to view model
            const int deliveryBothMethods = 3;
            // The folding matches the client report. JobQty sums every row, and rows with method 3
            // count in both EmailQty and SmsQty.
            return new valdaRia.Domain.Core.ViewModels.CompanyTransactionViewModel
            {
                CompanyCode = companyCode,
                JobQty = result.Sum(it => it.Count),
                EmailQty = result.Where(it => it.DeliveryMethod == 1 || it.DeliveryMethod == deliveryBothMethods).Sum(it => it.Count),
                SmsQty = result.Where(it => it.DeliveryMethod == 2 || it.DeliveryMethod == deliveryBothMethods).Sum(it => it.Count),
            };
        }
    }
}
