/*
 * Generic TransactionCalculateHistories repository plus an enumerable of histories between a start
 * date and an end date.
 */
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface ITransactionCalculateHistoryRepository : IRepository<TransactionCalculateHistories>
    {
        Task<IEnumerable<TransactionCalculateHistories>> GetTransactionHistoriesAsync(DateTime startDate, DateTime endDate);
    }
}
