/*
 * Reads SMS delivery reports in two ways: a single exact-match lookup through EF, and a paged
 * summary. The summary runs SQL that the Syncfusion data adapter builds over dbo.SmsReportSummary,
 * executed with Dapper on the context's connection.
 */
using Microsoft.EntityFrameworkCore;
using Dapper;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;
using Mapster;
using System;
using System.Linq;
using System.Threading.Tasks;
using ZonedDateTime;

namespace valdaRia.Core.Data.Repository
{
    public class SmsDeliveryReportRepository : Repository<SmsdeliveryReport>, ISmsDeliveryReportRepository
    {
        public SmsDeliveryReportRepository(ValdaRiaDbContext context) : base(context) { }

        public Task<SmsdeliveryReport> GetSmsReport(string eTaxNo, string companyCode, string productCode, string templateNo, string documentNo, string telNo)
        {
            // The query is untracked, all six values must match, and null comes back when no row
            // does.
            return Db.SmsdeliveryReports.AsNoTracking().FirstOrDefaultAsync(f => f.EtaxNo == eTaxNo && f.CompanyCode == companyCode &&
            f.ProductCode == productCode && f.TemplateNo == templateNo && f.DocumentNo == documentNo && f.SmstelNo == telNo);
        }

        public async Task<ListWithIndexOf<SmsDeliveryReportSummary>> GetSmsReportSummary(string companyCode, SyncfusionDataAdapterRequest adapterRequest, DateTime dateLimit)
        {
            var sda = new SyncfusionDataAdapter<SmsDeliveryReportSummary>();

            var paging = new PagingViewModel(adapterRequest.Take, adapterRequest.Skip);

            string? key = null;
            if (adapterRequest.Search?.Any() == true)
            {
                // Only the first search entry is used. Its key becomes the keyword parameter and
                // its field list gains "Keyword", which changes the caller's request object.
                key = adapterRequest.Search[0].Key;
                adapterRequest.Search[0].Fields.Add("Keyword");
            }

            var statements = sda.CreateSqlStatement("dbo.SmsReportSummary(@companyCode, @keyword, @dateLimit, @dateEnd)", adapterRequest, out Dapper.DynamicParameters parameters);
            // These named values are merged into the parameters the adapter already built for
            // filtering and paging.
            parameters.AddDynamicParams(new
            {
                companyCode,
                keyword = key,
                dateLimit,
                dateEnd = ZonedDateTimeHelper.Now
            });

            // The statements array is read by position: 0 is the page of rows, 1 is the total
            // count and 2 is the property summaries.
            var result = await Db.Database.GetDbConnection().QueryAsync<SmsDeliveryReportSummary>(statements[0], parameters);

            var count = 0;
            if (adapterRequest.RequiresCounts)
            {
                count = await Db.Database.GetDbConnection().QueryFirstOrDefaultAsync<int>(statements[1], parameters);
            }
            else
            {
                // When no count is requested, this is only the number of rows on the page, for
                // example 10 when Take is 10 even though more rows exist.
                count = result.Count();
            }

            var results = new ListWithIndexOf<SmsDeliveryReportSummary>(result, count, paging);
            if (!string.IsNullOrEmpty(adapterRequest.IncludePropertySummary))
            {
                results.PropertySummaries = await Db.Database.GetDbConnection().QueryAsync<PropertySummaryModel>(statements[2], parameters);
            }

            return results;
        }
    }
}
