/*
 * Returns one page of job task summaries for a company, shaped as a MUI data grid response. The
 * company code, the first quick-filter keyword and a date limit go in as Dapper parameters to the
 * dbo.JobTaskSummary source expression, and the grid query helpers build and run the statement
 * against Db.
 */
using Dapper;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;

namespace valdaRia.Core.Data.Repository;

public class JobTaskV2Repository : Repository<JobTask>, IJobTaskV2Repository
{
    protected readonly ValdaRiaDbContext DbContext;

    public JobTaskV2Repository(ValdaRiaDbContext context) : base(context)
    {
        DbContext = context;
    }

    public Task<MuiDataGridResponse<JobTaskSummary>> GetTasks(
        string companyCode,
        MuiDataGridQueryOption request,
        DateTime dateLimit)
    {
        // Only the first quick-filter value is used. A null or empty list gives a null keyword,
        // and that null is still bound as @Keyword.
        var keyword = request.FilterModel.QuickFilterValues?.FirstOrDefault();
        
        var parameters = new DynamicParameters();
        parameters.Add("@CompanyCode", companyCode);
        parameters.Add("@Keyword", keyword);
        // The limit is sent as yyyy-MM-dd text, so any time-of-day part of dateLimit is dropped.
        parameters.Add("@DateLimit", dateLimit.ToString("yyyy-MM-dd"));
        
        // The function's own parameters already carry the company filter, so the where-clause
        // argument is empty.
        return request.CreateSqlStatementParams<JobTaskSummary>(
                $"dbo.JobTaskSummary(@CompanyCode, @Keyword, @DateLimit)",
                "CompanyCode",
                "*",
                string.Empty,
                parameters)
            .ToMuiDataGridResponseAsync<JobTaskSummary>(Db, request);
    }

}
