/*
 * Stores running-number settings per company and document code and hands out the next number from
 * a counter. IncrementEndNumberAsync does its read and write inside a unit-of-work transaction
 * wrapped in the context's execution strategy. The range methods save straight through the context
 * instead.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Domain.Core.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdaRia.Core.Data.Repository
{
    public class RunningNumberSettingRepository : Repository<RunningNumberSetting>, IRunningNumberSettingRepository
    {
        private readonly ICommonUnitOfWork _uow;
        public RunningNumberSettingRepository(ValdaRiaDbContext context, ICommonUnitOfWork uow) : base(context)
        {
            _uow = uow;
        }

        public async Task<List<RunningNumberSetting>> GetByCompanyCode(string companyCode)
        {
            return await DbSet.AsNoTracking().Where(w => w.CompanyCode == companyCode).ToListAsync();
        }

        /// <summary>
        /// Saves at once rather than waiting for a later SaveChanges call, and returns the same
        /// list it was given.
        /// </summary>
        public async Task<List<RunningNumberSetting>> AddRangeAsync(List<RunningNumberSetting> runningNumberSettings)
        {
            await DbSet.AddRangeAsync(runningNumberSettings);
            await Db.SaveChangesAsync();
            return runningNumberSettings;
        }

        public async Task<List<RunningNumberSetting>> UpdateRangeAsync(List<RunningNumberSetting> runningNumberSettings)
        {
            DbSet.UpdateRange(runningNumberSettings);
            await Db.SaveChangesAsync();
            return runningNumberSettings;
        }

        public async Task<bool> IsPrefixInUseAsync(string companyCode, string prefix, string? documentCode)
        {
            if (string.IsNullOrWhiteSpace(prefix) || string.IsNullOrWhiteSpace(companyCode))
            {
                return false;
            }
            // When documentCode is null or empty the last clause is false, so the result is false.
            // Otherwise only an active row with the same company and prefix under a different
            // document code counts: prefix "INV" held by document "A" is in use when asked for "B"
            // but not when asked for "A".
            return await DbSet.AsNoTracking().AnyAsync(w => w.IsActive && w.CompanyCode == companyCode && w.Prefix == prefix && (!string.IsNullOrEmpty(documentCode) && w.DocumentCode != documentCode));
        }

        public async Task<int> IncrementEndNumberAsync(string companyCode, string documentCode, int startAt)
        {
            var strategy = Db.Database.CreateExecutionStrategy();
            // The strategy may run this whole delegate again, so the transaction is begun inside
            // it, not outside.
            return await strategy.ExecuteAsync(async () =>
            {
                await _uow.BeginTransaction();
                try
                {
                    var setting = await DbSet.Where(w => w.CompanyCode == companyCode && w.DocumentCode == documentCode && w.IsActive == true).FirstOrDefaultAsync();
                    if (setting == null)
                    {
                        // When no setting is active, the most recently created one for the company
                        // and document is bumped, even if it is inactive.
                        setting = await DbSet.Where(w => w.CompanyCode == companyCode && w.DocumentCode == documentCode).OrderByDescending(w => w.DateCreated).FirstOrDefaultAsync();
                    }
                    if (setting == null)
                    {
                        // With no setting at all, the empty transaction is committed and 0 is
                        // returned, so callers get 0 instead of an exception.
                        await _uow.CommitTransaction();
                        return 0;
                    }
                    if (setting.EndNumber < startAt)
                    {
                        // Brings the counter up to startAt. With EndNumber 5 and startAt 10 it
                        // becomes 9 here and 10 below; with EndNumber 12 it simply becomes 13.
                        setting.EndNumber = startAt - 1;
                    }
                    setting.EndNumber = setting.EndNumber + 1;
                    var currentNumber = setting.EndNumber;
                    await Db.SaveChangesAsync();
                    await _uow.CommitTransaction();
                    return currentNumber;
                }
                catch
                {
                    await _uow.RollbackTransaction();
                    throw;
                }
            });
        }
    }
}
