using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace valdaRia.Domain.Core.Interfaces
{
    /// <summary>
    /// Generic data access over one entity set, implemented by Repository&lt;TDbContext, TEntity&gt;.
    /// Add, Update and Remove only mark entities; SaveChanges or SaveChangesAsync writes them.
    /// </summary>
    public interface IRepository<TEntity> : IDisposable where TEntity : class
    {
        void Add(TEntity obj);
        void AddRange(IEnumerable<TEntity> objs);
        TEntity GetById<T>(T id);
        TEntity GetById(params object[] pks);
        Task<TEntity> GetByIdAsync<T>(T id);
        Task<TEntity> GetByIdAsync<T>(T id, bool trackChange);
        Task<TEntity> GetByIdAsync(params object[] pks);
        IQueryable<TEntity> GetAll();
        IQueryable<TEntity> AsQueryable();
        void Update(TEntity obj);
        void Remove(TEntity entity);
        void Remove(IEnumerable<TEntity> entities);
        int SaveChanges();
        Task<int> SaveChangesAsync();
        ChangeTracker ChangeTracker { get; }
        void ClearChangeTracker<T>(T entity) where T : class;
    }
}
