/*
 * Runs the stored procedure [dbo].[DataGrid_Sms] to fetch SMS delivery report summaries for one
 * company code. GetSmsReportSummary turns a data-grid query into procedure parameters: page, first
 * sort column, array filters, date range and quick-filter keyword. It then hands the statement to
 * grid helpers that produce a paged response. GetSmsReportSummaryXlsx feeds the same procedure
 * from an export request. It first checks that the company exists, then asks for every row in one
 * page and fills any missing dates from the company's creation date and the current time.
 */
using System.Data;
using Dapper;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;
using Microsoft.EntityFrameworkCore;

namespace valdaRia.Core.Data.Repository;

public class SmsDeliveryReportV2Repository : Repository<SmsdeliveryReport>,
    ISmsDeliveryReportV2Repository
{
    /// <summary>
    /// Same context passed to the base class; used here both by the grid helpers and to open the
    /// connection for the Dapper query.
    /// </summary>
    private readonly ValdaRiaDbContext context;

    public SmsDeliveryReportV2Repository(ValdaRiaDbContext context) : base(context)
    {
        this.context = context;
    }


    public Task<MuiDataGridResponse<SmsDeliveryReportSummary>> GetSmsReportSummary(
        string companyCode,
        MuiDataGridQueryOption query)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@CompanyCode", companyCode);
        parameters.Add("@Page", query.Page);
        parameters.Add("@PageSize", query.PageSize);

        // Only the first sort entry is sent; with an empty sort model neither @SortBy nor
        // @SortOrder is added.
        if (query.SortModel.Count > 0)
        {
            parameters.Add("@SortBy", query.SortModel[0].Field);
            parameters.Add("@SortOrder", query.SortModel[0].Sort);
        }

        query.AddArrayFilterParameters(parameters, new Dictionary<string, string>
        {
            { "productCode", "@ProductFilter" },
            { "documentType", "@TypeFilter" },
            { "statusGroup", "@StatusFilter" }
        });

        // Both bounds come from filter items on the "dateStart" field, told apart by operator; the
        // first matching item of each kind wins.
        var dateStart =
            query.FilterModel.Items.Where(it => it.Field == "dateStart" && it.Operator == "onOrAfter")
                .FirstOrDefault()?.Value?.ToString();
        var dateEnd =
            query.FilterModel.Items.Where(it => it.Field == "dateStart" && it.Operator == "onOrBefore")
                .FirstOrDefault()?.Value?.ToString();

        // The range is sent only when both bounds are present, so a single bound on its own is
        // dropped and no date filter is applied.
        if (!string.IsNullOrEmpty(dateStart) && !string.IsNullOrEmpty(dateEnd))
        {
            parameters.Add("@DateStart", dateStart);
            parameters.Add("@DateEnd", dateEnd);
        }

        // Only the first quick-filter value becomes @Keyword; later values are not sent.
        if (query.FilterModel.QuickFilterValues.Length > 0)
            parameters.Add("@Keyword", query.FilterModel.QuickFilterValues[0]);

        return query.CreateProcedureStatement<SmsDeliveryReportSummary>("[dbo].[DataGrid_Sms]", parameters)
            .ToMuiDataGridResponseAsync(context, query);
    }

    public async Task<List<SmsDeliveryReportSummary>> GetSmsReportSummaryXlsx(
        string companyCode,
        ReportQueryXlsx request)
    {
        // Check if the Company exists
        var company = await context.Companies
            .FirstOrDefaultAsync(c => c.CompanyCode == companyCode);
        // An unknown company code yields null rather than an empty list.
        if (company is null) return null;

        var parameters = new DynamicParameters();
        parameters.Add("@CompanyCode", companyCode);
        parameters.Add("@Page", 0);
        // Page 0 with a page size of int.MaxValue asks the procedure for every matching row in a
        // single page.
        parameters.Add("@PageSize", int.MaxValue);
        // Each array filter is sent as one comma-joined string, e.g. ["A","B"] becomes "A,B"; a
        // null or empty array adds no parameter.
        if (request.ProductCode is { Length: > 0 })
            parameters.Add("@ProductFilter", string.Join(",", request.ProductCode));

        if (request.DocumentCode is { Length: > 0 })
            parameters.Add("@TypeFilter", string.Join(",", request.DocumentCode));

        if (request.StatusGroup is { Length: > 0 })
            parameters.Add("@StatusFilter", string.Join(",", request.StatusGroup));

        // Unlike the grid path, both dates are always sent: a missing start falls back to the
        // company's creation date, a missing end to now, each as yyyy-MM-dd.
        var dateStart = request.StartDate.HasValue ? request.StartDate.Value.ToString("yyyy-MM-dd") : company.DateCreated.ToString("yyyy-MM-dd");
        var dateEnd = request.EndDate.HasValue ? request.EndDate.Value.ToString("yyyy-MM-dd") : ZonedDateTime.ZonedDateTimeHelper.Now.ToString("yyyy-MM-dd");

        parameters.Add("@DateStart", dateStart);
        parameters.Add("@DateEnd", dateEnd);

        if (!string.IsNullOrEmpty(request.Keyword))
            parameters.Add("@Keyword", request.Keyword);

        using var reader = await context.Database.GetDbConnection().QueryMultipleAsync(
            "[dbo].[DataGrid_Sms]", parameters, commandType: CommandType.StoredProcedure);

        // Only the first result set is read; any further sets the procedure returns are left
        // unread and released with the reader.
        return [.. reader.Read<SmsDeliveryReportSummary>()];
    }
}
