/*
 * Reads email delivery report rows from the stored procedure [dbo].[DataGrid_Email] and stores
 * each company's custom email domain setting. The grid method turns a data grid query into Dapper
 * parameters and hands them to CreateProcedureStatement and ToMuiDataGridResponseAsync. The
 * spreadsheet method calls the same procedure on the context's connection and asks for every row
 * in one page. The two domain methods read or upsert the first CompanyCustomEmailDomains row
 * matching a company code through the shared DbContext.
 */
using Dapper;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;
using ZonedDateTime;

namespace valdaRia.Core.Data.Repository
{
    public class EmailDeliveryReportV2Repository : IEmailDeliveryReportV2Repository
    {
        protected readonly ValdaRiaDbContext DbContext;
        public EmailDeliveryReportV2Repository(ValdaRiaDbContext context)
        {
            DbContext = context;
        }

        public Task<MuiDataGridResponse<EmailDeliveryReportSummary>> GetEmailReportSummary(string companyCode,MuiDataGridQueryOption query)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@CompanyCode", companyCode);
            parameters.Add("@Page", query.Page);
            parameters.Add("@PageSize", query.PageSize);
            // Only the first sort column is passed; with an empty SortModel, @SortBy and
            // @SortOrder are not added at all.
            if (query.SortModel.Count > 0)
            {
                parameters.Add("@SortBy", query.SortModel[0].Field);
                parameters.Add("@SortOrder", query.SortModel[0].Sort);
            }
            // Grid field names on the left map to procedure parameter names on the right, with ","
            // given as the separator.
            query.AddArrayFilterParameters(parameters, new Dictionary<string, string> {
                { "productCode", "@ProductFilter" },
                { "documentType", "@TypeFilter" },
                { "statusGroup", "@StatusFilter" }
            }, ",");
            // Both bounds come from filter items on the same "dateStart" field and differ only by
            // operator; if an operator repeats, the first item wins.
            var startFilter = query.FilterModel.Items.Where(it => it.Field == "dateStart" && it.Operator == "onOrAfter").FirstOrDefault();
            var endFilter = query.FilterModel.Items.Where(it => it.Field == "dateStart" && it.Operator == "onOrBefore").FirstOrDefault();
            string? dateStart = startFilter?.Value?.ToString();
            string? dateEnd = endFilter?.Value?.ToString();

            // The range is sent only when both bounds are present, so a lone onOrAfter value adds
            // neither @DateStart nor @DateEnd.
            if (!string.IsNullOrEmpty(dateStart) && !string.IsNullOrEmpty(dateEnd))
            {
                parameters.Add("@DateStart", dateStart);
                parameters.Add("@DateEnd", dateEnd);
            }

            // Only the first quick filter value becomes the keyword; any further values are
            // ignored.
            if (query.FilterModel.QuickFilterValues.Length > 0)
            {
                parameters.Add("@Keyword", query.FilterModel.QuickFilterValues[0]);
            }
            return query.CreateProcedureStatement<EmailDeliveryReportSummary>("[dbo].[DataGrid_Email]", parameters).ToMuiDataGridResponseAsync<EmailDeliveryReportSummary>(DbContext, query);
        }

        public async Task<bool> UpdateCustomEmailDomain(CreateCustomEmailModel emailDomain, string companyCode, CancellationToken cancellationToken = default)
        {
            // Upsert: insert a new row when the company has none, otherwise change the tracked
            // entity in place.
            var emailDomainByCompany = await DbContext.CompanyCustomEmailDomains.FirstOrDefaultAsync(c => c.CompanyCode == companyCode,cancellationToken);
            if (emailDomainByCompany == null)
            {
                // A blank or whitespace Custom value is stored as an empty string, otherwise it is
                // trimmed, e.g. "  abc  " becomes "abc".
                var createCustomEmailDomain = new CompanyCustomEmailDomain
                {
                    CompanyCode = companyCode,
                    EmailDomain = string.IsNullOrWhiteSpace(emailDomain.Custom) ? string.Empty : emailDomain.Custom.Trim(),
                    BasicDomain = emailDomain.Basic,
                    DateCreated = ZonedDateTimeHelper.Now
                };

                DbContext.CompanyCustomEmailDomains.Add(createCustomEmailDomain);
                // True when at least one row was written.
                return await DbContext.SaveChangesAsync(cancellationToken) > 0;
            }

            // The update path sets DateModified and leaves DateCreated as it was.
            emailDomainByCompany.EmailDomain = string.IsNullOrWhiteSpace(emailDomain.Custom) ? string.Empty : emailDomain.Custom.Trim();
            emailDomainByCompany.BasicDomain = emailDomain.Basic;
            emailDomainByCompany.DateModified = ZonedDateTimeHelper.Now;
            return await DbContext.SaveChangesAsync(cancellationToken) > 0;
        }

        public async Task<CreateCustomEmailModel> GetSettingByCompanyCode(string companyCode, CancellationToken cancellationToken = default)
        {
            var emailDomainByCompany = await DbContext.CompanyCustomEmailDomains.FirstOrDefaultAsync(c => c.CompanyCode == companyCode, cancellationToken);
            // A company without a row gets empty strings rather than null, so callers can read
            // both fields directly.
            if (emailDomainByCompany == null)
            {
                return new CreateCustomEmailModel { Basic = string.Empty, Custom = string.Empty };
            }
            return new CreateCustomEmailModel { Basic = emailDomainByCompany.BasicDomain, Custom = emailDomainByCompany.EmailDomain };
        }

        public async Task<List<EmailDeliveryReportSummary>> GetEmailReportSummaryXlsx(string companyCode, ReportQueryXlsx request, CancellationToken cancellationToken)
        {
            var company = await DbContext.Companies.FirstOrDefaultAsync(i => i.CompanyCode == companyCode, cancellationToken);
            // An unknown company code yields null rather than an empty list.
            if (company == null)
            {
                return null;
            }

            var parameters = new DynamicParameters();
            parameters.Add("@CompanyCode", companyCode);
            // Page 0 with int.MaxValue as the page size asks the procedure for all matching rows
            // in a single page.
            parameters.Add("@Page", 0);
            parameters.Add("@PageSize", int.MaxValue);


            // The null-conditional check is false for a null array as well as an empty one, so the
            // filter is added only when values exist.
            if (request.ProductCode?.Length > 0)
            {
                parameters.Add("@ProductFilter", string.Join(",", request.ProductCode));
            }

            if (request.DocumentCode?.Length > 0)
            {
                parameters.Add("@TypeFilter", string.Join(",", request.DocumentCode));
            }
            if (request.StatusGroup?.Length > 0)
            {
                parameters.Add("@StatusFilter", string.Join(",", request.StatusGroup));
            }
            // Unlike the grid method, the range is always sent: a missing start falls back to the
            // company's DateCreated and a missing end to today, both formatted yyyy-MM-dd.
            var dateStart = request.StartDate.HasValue ? request.StartDate.Value.ToString("yyyy-MM-dd") : company.DateCreated.ToString("yyyy-MM-dd");
            var dateEnd = request.EndDate.HasValue ? request.EndDate.Value.ToString("yyyy-MM-dd") : ZonedDateTimeHelper.Now.ToString("yyyy-MM-dd");
            parameters.Add("@DateStart", dateStart);
            parameters.Add("@DateEnd", dateEnd);

            if (!string.IsNullOrEmpty(request.Keyword))
            {
                parameters.Add("@Keyword", request.Keyword);
            }
      
            // The procedure is called directly on the context's connection through Dapper, and
            // only the first result set is read; disposing the reader releases the rest.
            using var result = await DbContext.Database.GetDbConnection().QueryMultipleAsync("[dbo].[DataGrid_Email]", parameters, null, null, System.Data.CommandType.StoredProcedure);
            // The rows are turned into a list before the reader is disposed on return.
            return result.Read<EmailDeliveryReportSummary>().ToList();
        }
    }
}
