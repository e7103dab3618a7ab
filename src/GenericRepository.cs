using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using valdaRia.Domain.Core.Interfaces;
using ZonedDateTime;
using Exceptionless;
using Mapster;

namespace valdaRia.Core.Data.Repository
{
    /// <summary>
    /// Generic Repository
    /// </summary>
    /// <typeparam name="TDbContext">DB context</typeparam>
    /// <typeparam name="TEntity">Database Entity</typeparam>
    public class Repository<TDbContext, TEntity> : IRepository<TEntity>, IDisposable where TEntity : class where TDbContext : DbContext
    {
        /// <summary>
        /// The context is held for the repository's lifetime and is disposed with it, so one
        /// context must not be shared with code that outlives this repository.
        /// </summary>
        protected readonly TDbContext Db;
        protected readonly DbSet<TEntity> DbSet;
        protected readonly SyncfusionDataAdapter<TEntity> SyncfusionDataAdapter;

        public Repository(TDbContext context)
        {
            Db = context;
            DbSet = Db.Set<TEntity>();
            SyncfusionDataAdapter = new SyncfusionDataAdapter<TEntity>();
        }

        /// <summary>
        /// Add new item in that table and will be mark as Added State
        /// </summary>
        public virtual void Add(TEntity obj)
        {
            DbSet.Add(obj);
        }

        public virtual void AddRange(IEnumerable<TEntity> objs)
        {
            DbSet.AddRange(objs);
        }

        /// <summary>
        /// Get entity using pk field. 
        /// So, entity must has a pk attribute.
        /// </summary>
        /// <typeparam name="T">Pk type</typeparam>
        /// <param name="id">Pk value</param>
        public virtual TEntity GetById<T>(T id)
        {
            return DbSet.Find(id);
        }

        /// <summary>
        /// Get entity using pk field. 
        /// So, entity must has a pk attribute.
        /// </summary>
        /// <param name="pks">Pk values</param>
        public TEntity GetById(params object[] pks)
        {
            return DbSet.Find(pks);
        }

        /// <summary>
        /// Get entity using pk field. 
        /// So, entity must has a pk attribute.
        /// </summary>
        /// <typeparam name="T">Pk type</typeparam>
        /// <param name="id">Pk value</param>
        public virtual async Task<TEntity> GetByIdAsync<T>(T id)
        {
            return await DbSet.FindAsync(id);
        }

        public virtual async Task<TEntity> GetByIdAsync<T>(T id, bool trackChange)
        {
            var entity = await GetByIdAsync(id);
            if (!trackChange)
            {
                // Find may return an entity that was already tracked before this call, so
                // detaching here also stops tracking for any earlier reference to the same
                // instance.
                var entry = Db.ChangeTracker.Entries<TEntity>().FirstOrDefault(it => it.Entity == entity);
                // When the key matches no row, entity is null and no entry matches, so nothing is
                // detached and null is returned.
                if (entry != null)
                    entry.State = EntityState.Detached;
            }
            return entity;
        }

        /// <summary>
        /// Get entity using pk field. 
        /// So, entity must has a pk attribute.
        /// </summary>
        /// <param name="pks">Pk values</param>
        public async Task<TEntity> GetByIdAsync(params object[] pks)
        {
            return await DbSet.FindAsync(pks);
        }

        /// <summary>
        /// Get all entities from this table
        /// It is dangerous because all the record will be queryied.
        /// </summary>
        public virtual IQueryable<TEntity> GetAll()
        {
            return DbSet;
        }

        public virtual IQueryable<TEntity> AsQueryable()
        {
            return DbSet;
        }

        /// <summary>
        // Mark this entity as update state
        /// </summary>
        public virtual void Update(TEntity obj)
        {
            DbSet.Update(obj);
        }

        /// <summary>
        /// Mark delete state
        /// </summary>
        public virtual void Remove(TEntity entity)
        {
            DbSet.Remove(entity);
        }

        public virtual void Remove(IEnumerable<TEntity> entities)
        {
            DbSet.RemoveRange(entities);
        }

        /// <summary>
        /// Builds an UPDATE of the rows the query selects, ending in an open SET clause to which
        /// the caller appends its assignments. The query's values come first, declared as the
        /// provider's ToQueryString declares them, so the text runs without parameters.
        /// </summary>
        protected string CreateSqlStatement(Func<IQueryable<TEntity>, IQueryable<TEntity>> query)
        {
            var queryString = query(DbSet.AsNoTracking()).ToQueryString();
            var select = queryString.IndexOf("SELECT ", StringComparison.Ordinal);
            return $"{queryString[..select]}WITH [T] AS ({queryString[select..]}) UPDATE [T] SET ";
        }

        /// <summary>
        /// Save all change made by Add, Update, Delete method above
        /// </summary>
        public int SaveChanges()
        {
            try
            {
                return Db.SaveChanges();
            }
            catch (DbUpdateException)
            {
                // Runs only when the save fails with a database update error; it reports every
                // tracked string longer than its configured max length, then the original
                // exception is rethrown unchanged.
                LogTruncationRisk();
                throw;
            }

        }

        public async Task<int> SaveChangesAsync()
        {
            try
            {
                return await Db.SaveChangesAsync();
            }
            catch (DbUpdateException)
            {
                LogTruncationRisk();
                throw;
            }
        }

        protected void LogTruncationRisk()
        {
            // Scans all tracked entries, not just changed ones, so an over-long value on an
            // unchanged entity is reported too.
            foreach (var entry in Db.ChangeTracker.Entries())
            {
                foreach (var prop in entry.Properties.Where(it => it.Metadata.ClrType == typeof(string)))
                {
                    var value = prop.CurrentValue as string;
                    if (value != null)
                    {
                        // Properties with no configured max length are skipped, since there is no
                        // limit to compare against.
                        var maxLength = prop.Metadata.GetMaxLength();
                        if (maxLength.HasValue && value.Length > maxLength.Value)
                        {
                            ExceptionlessClient.Default.CreateLog("SaveChangesAsync",$"String truncation risk: Entity '{entry.Entity.GetType().Name}' " +
                                $"Property '{prop.Metadata.Name}' exceeds max length of {maxLength.Value}. " +
                                $"Actual length: {value.Length}", Exceptionless.Logging.LogLevel.Error)
                            .AddTags("EFCore")
                            .Submit();
                        }
                    }
                }
            }
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The disposing flag is ignored, so the context is disposed on every call, including
            // repeated calls.
            Db.Dispose();
        }

        public ChangeTracker ChangeTracker => Db.ChangeTracker;

        public void ClearChangeTracker<T>(T entity) where T : class
        {
            // Detaches only the first tracked entry holding this exact instance; an untracked
            // entity is ignored.
            var entry = Db.ChangeTracker.Entries<T>().FirstOrDefault(it => it.Entity == entity);
            if (entry == null) { return; }
            entry.State = EntityState.Detached;
        }
    }
}
