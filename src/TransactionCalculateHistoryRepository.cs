/*
 * Reads untracked calculation history rows whose start and end fall on the same calendar days as
 * the given dates, ignoring time of day, so any DateStart on startDate's day matches whatever its
 * hour.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace valdaRia.Core.Data.Repository
{
    public class TransactionCalculateHistoryRepository : Repository<TransactionCalculateHistories>,ITransactionCalculateHistoryRepository
    {
        public TransactionCalculateHistoryRepository(ValdaRiaDbContext context) :base(context)
        {
            
        }
        public async Task<IEnumerable<TransactionCalculateHistories>> GetTransactionHistoriesAsync(DateTime startDate,DateTime endDate)
        {
            return await DbSet.AsNoTracking().Where(x => x.DateStart.Date == startDate.Date && x.DateEnd.Date == endDate.Date).ToListAsync();
        }
     
    }
}
