/*
 * Reads job task summaries from the table-valued function dbo.JobTaskSummary using Dapper on the
 * Entity Framework connection, and reads or updates JobTask entities through Entity Framework.
 * GetTasks turns a Syncfusion grid request into SQL and runs up to three statements with one
 * parameter set: rows, an optional count and optional property summaries. UpdateJobStatusByJobNo
 * saves the new status and then re-reads the row through the summary function.
 */
using Dapper;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Domain.Core.Dtos;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using JobTaskSummary = valdaRia.Core.Domain.Models.JobTaskSummary;

namespace valdaRia.Core.Data.Repository
{
    public class JobTaskRepository : Repository<JobTask>, IJobTaskRepository
    {
        public JobTaskRepository(ValdaRiaDbContext context) : base(context)
        {
        }

        public async Task<ListWithIndexOf<JobTaskSummary>> GetTasks(string companyCode,
            SyncfusionDataAdapterRequest adapterRequest, DateTime dateLimit)
        {
            var adapter = new SyncfusionDataAdapter<JobTaskSummary>();
            var paging = new PagingViewModel(adapterRequest.Take, adapterRequest.Skip);
            // Only the first search entry supplies the keyword, and "Keyword" is appended to that
            // entry's Fields before the SQL is generated; this changes the caller's request
            // object.
            string keyword =
                adapterRequest.Search?.Any() == true ? adapterRequest.Search[0].Key : null;
            if (adapterRequest.Search?.Any() == true)
                adapterRequest.Search[0].Fields.Add("Keyword");

            string[] statements = adapter.CreateSqlStatement("dbo.JobTaskSummary(@companyCode, @keyword, @dateLimit)",
                adapterRequest, out DynamicParameters parameters);

            // The function arguments are added after generation, so they share one
            // DynamicParameters set with whatever parameters the generated statements use.
            parameters.AddDynamicParams(new
            {
                companyCode,
                keyword,
                dateLimit
            });

            var result = await Db.Database.GetDbConnection()
                .QueryAsync<JobTaskSummary>(statements[0], parameters);
            // Without RequiresCounts, the count is simply the number of rows the first statement
            // returned.
            int count = adapterRequest.RequiresCounts
                ? await Db.Database.GetDbConnection().QueryFirstOrDefaultAsync<int>(statements[1], parameters)
                : result.Count();
            var results = new ListWithIndexOf<JobTaskSummary>(result, count, paging);

            // The third statement runs only when IncludePropertySummary is non-empty; otherwise
            // PropertySummaries keeps whatever value ListWithIndexOf gives it.
            if (!string.IsNullOrEmpty(adapterRequest.IncludePropertySummary))
            {
                results.PropertySummaries = await Db.Database.GetDbConnection()
                    .QueryAsync<PropertySummaryModel>(statements[2], parameters);
            }

            return results;
        }

        public Task<JobTaskSummary> GetTaskById(string eTaxNo, string companyCode = null,
            DateTime? dateLimit = null) =>
            Db.Database.GetDbConnection().QueryFirstOrDefaultAsync<JobTaskSummary>(
                $@"SELECT * FROM dbo.JobTaskSummary(@companyCode, NULL, @dateLimit) WHERE ETaxNo = @eTaxNo",
                new { eTaxNo, companyCode, dateLimit }
            );

        public async Task<JobTaskSummary> UpdateJobStatusByJobNo(string eTaxNo, JobStatus status)
        {
            var res = await Db.JobTasks.FirstOrDefaultAsync(c => c.EtaxNo == eTaxNo);
            if (res == null) return null;
            res.StatusId = (int)status;
            await Db.SaveChangesAsync();

            // The row is re-read through the summary function with a null company code and date
            // limit, so the returned summary includes the new status.
            return await GetTaskById(eTaxNo);
        }

        public Task<JobTask> GetTaskByJobOrderNo(string jobOrderNo) =>
            Db.JobTasks.AsNoTracking()
                .FirstOrDefaultAsync(f => f.JobOrderNo == jobOrderNo);

        public async Task<List<JobTask>> GetJobTasksByCompanyCode(ReGenerateDocumentDto reGenerateDocument)
        {
            // A non-blank eTax number takes priority, and the company, date, regeneration and
            // status filters are then all skipped.
            if (!string.IsNullOrWhiteSpace(reGenerateDocument.EtaxNo))
            {
                return await DbSet.Where(x => x.EtaxNo == reGenerateDocument.EtaxNo).ToListAsync();
            }
            
            var jobTasks = DbSet.Where(x => x.CompanyCode == reGenerateDocument.CompanyCode &&
                                            x.DateCreated >= reGenerateDocument.StartDate &&
                                            x.DateCreated <= reGenerateDocument.EndDate);
            
            // Unless detail regeneration is requested, tasks with DateRegenerated already set are
            // excluded.
            if (!reGenerateDocument.IsReGenerateJobTaskDetail)
            {
                jobTasks = jobTasks.Where(x => x.DateRegenerated == null);
            }
            
            // A StatusId of null or 0 means no specific status, so the range above 9990 up to
            // Completed applies instead.
            if (reGenerateDocument.StatusId is not null && reGenerateDocument.StatusId != 0)
            {
                jobTasks = jobTasks.Where(x => x.StatusId == reGenerateDocument.StatusId.Value);
            }
            else
            {
                jobTasks = jobTasks.Where(x => x.StatusId > 9990 && x.StatusId <= (int)JobStatus.Completed);    
            }

            // Tasks are returned oldest first, by creation date.
            return await jobTasks.OrderBy(x => x.DateCreated).ToListAsync();
        }

        public async Task<JobTask> GetJobTaskByEtaxNoAsync(string etaxNo)
        {
            return await DbSet.Include(i => i.JobTaskDetails)
                .FirstOrDefaultAsync(i => i.EtaxNo == etaxNo);
        }
    }
}
