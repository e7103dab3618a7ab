/*
 * Coordinates saving and an explicit database transaction over one shared context. The usual order
 * is BeginTransaction, then Commit to save changes, then CommitTransaction or RollbackTransaction.
 * Dispose then releases the transaction and the context.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Storage;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace valdaRia.Core.Data.UoW
{
    /// <summary>
    /// Wraps one ValdaRiaDbContext and at most one open transaction; disposing this unit of work
    /// also disposes the context and any transaction.
    /// </summary>
    public class UnitOfWork : ICommonUnitOfWork, IUnitOfWork, IDisposable
    {
        private readonly ValdaRiaDbContext dbContext;
        /// <summary>
        /// This is null until BeginTransaction runs, so calling CommitTransaction or
        /// RollbackTransaction first dereferences null. It is not reset after a commit or rollback.
        /// </summary>
        private IDbContextTransaction dbContextTransaction;
        public ChangeTracker ChangeTracker => dbContext.ChangeTracker;

        public UnitOfWork(ValdaRiaDbContext dbContext)
        {
            this.dbContext = dbContext;
        }

        public async Task BeginTransaction(CancellationToken cancellationToken = default) { dbContextTransaction = await dbContext.Database.BeginTransactionAsync(cancellationToken); }
        /// <summary>
        /// The entity argument is not used, and every tracked entry is cleared.
        /// </summary>
        public void ClearChangeTracker<T>(T entity) { dbContext.ChangeTracker.Clear(); }
        /// <summary>
        /// Returns true only when at least one row was written. A save with no pending changes
        /// returns false.
        /// </summary>
        public async Task<bool> Commit(CancellationToken cancellationToken = default) { return (await dbContext.SaveChangesAsync(cancellationToken) > 0); }
        public Task CommitTransaction(CancellationToken cancellationToken = default) { return dbContextTransaction.CommitAsync(cancellationToken); }
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        /// <summary>
        /// The disposing flag is not checked, and the transaction, if any, and the context are both
        /// disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing) { dbContextTransaction?.Dispose(); dbContext.Dispose(); }
        public Task RollbackTransaction(CancellationToken cancellationToken = default) { return dbContextTransaction.RollbackAsync(cancellationToken); }
    }
}
