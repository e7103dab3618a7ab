/*
 * Stores and queries job task requests by key, LINE user id, LIFF id or company code through
 * Entity Framework, and feeds a MUI data grid through generated SQL. The Get methods use
 * AsNoTracking, so the entities they return are detached. UpdateStatus and UpdateDocumentUri
 * therefore call DbSet.Update, which attaches the entity and marks it modified before saving.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdaRia.Core.Domain.Models;
using Microsoft.EntityFrameworkCore;

namespace valdaRia.Core.Data.Repository
{
    public class JobTaskRequestsRepository : Repository<JobTaskRequests>, IJobTaskRequestsRepository
    {
        private readonly ValdaRiaDbContext _context;

        public JobTaskRequestsRepository(ValdaRiaDbContext context) : base(context)
        {
            _context = context;
        }

        public async Task<JobTaskRequests> AddJobTaskRequest(JobTaskRequests data)
        {
            DbSet.Add(data);
            // Null is returned when the save writes no rows, so callers must check for null
            // instead of assuming the insert succeeded.
            if (await _context.SaveChangesAsync() > 0)
            {
                return data;
            }

            return null;
        }

        public async Task<JobTaskRequests> GetJobRequestByKey(Guid key)
        {
            return await DbSet.AsNoTracking()
                .FirstOrDefaultAsync(w => w.JobTaskRequestId == key);
        }

        public async Task<List<JobTaskRequests>> GetJobRequestByLineUserId(string lineUserId)
        {
            return await DbSet.AsNoTracking().Where(w => w.LineUserId == lineUserId)
                .ToListAsync();
        }

        public async Task<List<JobTaskRequests>> GetJobRequestByLiffId(string liffId, string companyCode)
        {
            return await DbSet.AsNoTracking()
                .Where(w => w.CompanyCode == companyCode && w.LiffId == liffId)
                .ToListAsync();
        }

        public async Task<int> GetCountNewJobRequest(string companyCode)
        {
            // Requests with status 1008 for the company are counted by loading the matching rows
            // and counting them in memory.
            var data = await DbSet.AsNoTracking()
                .Where(w => w.CompanyCode == companyCode && w.StatusId == 1008)
                .ToListAsync();
            return data.Count;
        }

        public async Task<JobTaskRequests> UpdateStatus(int statusId, JobTaskRequests currentData)
        {
            // A null entity returns null without touching the database.
            if (currentData == null)
            {
                return null;
            }

            currentData.StatusId = statusId;
            // Update attaches the entity and marks all its properties modified, so every column is
            // written, not only StatusId.
            DbSet.Update(currentData);
            await _context.SaveChangesAsync();
            return currentData;
        }

        public async Task<JobTaskRequests> UpdateDocumentUri(Uri documentUri, JobTaskRequests currentData)
        {
            if (currentData == null)
            {
                return null;
            }
            
            currentData.DocumentUri = documentUri;
            DbSet.Update(currentData);
            await _context.SaveChangesAsync();
            return currentData;
        }

        public Task<MuiDataGridResponse<JobTaskRequestSummary>> GetJobRequestSummaries(string companyCode,
            MuiDataGridQueryOption query) =>
            query.CreateSqlStatement<JobTaskRequestSummary>("[dbo].[JobTaskRequests]", "CompanyCode",
                    whereCondition: $"CompanyCode = '{companyCode?.Replace("'", "''")}'")
                .ToMuiDataGridResponseAsync<JobTaskRequestSummary>(_context, query);
        public async Task<bool> UpdateLineUserIdByGuestGuIdAsync(string lineUserId, string guestGuId)
        {
            // ExecuteSqlRawAsync turns the {0} and {1} placeholders into SQL parameters; null
            // inputs are sent as empty strings, and the method returns true when any row changed.
            var statements = "UPDATE [dbo].[JobTaskRequests] SET [LineUserId] = {0} WHERE [GuestGuId] = {1}";
            var result = await Db.Database.ExecuteSqlRawAsync(statements, lineUserId ?? string.Empty,
                guestGuId ?? string.Empty);
            return result > 0;
        }
    }
}
