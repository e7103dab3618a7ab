namespace valdaRia.Core.Domain.Interfaces
{
    /// <summary>
    /// An explicit transaction on the scope's context. BeginTransaction must be awaited before
    /// CommitTransaction or RollbackTransaction.
    /// </summary>
    public interface ICommonUnitOfWork
    {
        Task BeginTransaction(CancellationToken cancellationToken = default);
        Task CommitTransaction(CancellationToken cancellationToken = default);
        Task RollbackTransaction(CancellationToken cancellationToken = default);
    }
}
