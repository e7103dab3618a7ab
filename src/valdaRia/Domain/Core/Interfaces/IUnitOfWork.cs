using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace valdaRia.Domain.Core.Interfaces
{
    /// <summary>
    /// Saves the pending changes of the scope's context; the transaction calls are on ICommonUnitOfWork,
    /// which resolves to the same instance.
    /// </summary>
    public interface IUnitOfWork
    {
        Task<bool> Commit(CancellationToken cancellationToken = default);
        ChangeTracker ChangeTracker { get; }
        void ClearChangeTracker<T>(T entity);
    }
}
