/*
 * Tests the generic repository, through ITemplateTokenRepository, and the unit of work. It covers
 * adds, finds, updates and removes, tracking on request, commits inside transactions, detaching
 * entities, and the console report a failed save writes before it rethrows. The repositories and
 * the unit of work share one change tracker, so a change queued through one is saved or cleared by
 * the other.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using SqlServer;
using valdaRia.Core.Data.Configuration;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using Xunit;

namespace valdaRia.Core.Data.Tests;

/// <summary>The generic repository (through ITemplateTokenRepository) and the unit of work.</summary>
public class RepositoryUnitOfWorkTests
{
    private static TemplateToken Token(string token, int id = 0) => new TemplateToken { Id = id, Token = token };

    [Fact]
    public async Task AddFindUpdateRemoveSave()
    {
        using var db = new TestDb();
        var repo = db.Get<ITemplateTokenRepository>();
        repo.Add(Token("t1", 1));
        repo.AddRange([Token("t2", 2), Token("t3", 3)]);
        // SaveChanges returns the number of rows written, here three inserts.
        Assert.Equal(3, repo.SaveChanges());

        var first = repo.GetById(1);
        first.Token = "changed";
        repo.Update(first);
        repo.Remove(await repo.GetByIdAsync((object)2));
        repo.Remove(repo.AsQueryable().Where(t => t.Id == 3).ToList());
        // One update plus two deletes, through the single-entity and list overloads of Remove,
        // again makes three.
        Assert.Equal(3, await repo.SaveChangesAsync());

        db.Context.ChangeTracker.Clear();
        Assert.Equal(["changed"], repo.GetAll().Select(t => t.Token));
        // The second lookup returns the same instance that the first one loaded and tracked.
        Assert.Same(await repo.GetByIdAsync(1), repo.GetById((object)1));
    }

    [Theory]
    [InlineData(false, "t1")]
    [InlineData(true, "changed")]
    public async Task GetByIdAsyncTracksOnlyWhenAsked(bool track, string saved)
    {
        using var db = new TestDb();
        db.Seed(Token("t1", 1));
        var repo = db.Get<ITemplateTokenRepository>();

        (await repo.GetByIdAsync(1, track)).Token = "changed";
        await repo.SaveChangesAsync();

        // Without tracking, the edited entity is not saved and the row keeps t1; with tracking,
        // the change is written. Either way an unknown id gives null.
        Assert.Equal(saved, db.Context.TemplateTokens.AsNoTracking().Single().Token);
        Assert.Null(await repo.GetByIdAsync(9, track));
    }

    [Fact]
    public async Task CommitIsKeptOnlyWhenTheTransactionCommits()
    {
        using var db = new TestDb();
        var work = db.Get<IUnitOfWork>();
        var transaction = db.Get<ICommonUnitOfWork>();
        var repo = db.Get<ITemplateTokenRepository>();

        await transaction.BeginTransaction();
        repo.Add(Token("rolled back"));
        // Commit returns true when rows were written, even inside a transaction that is later
        // rolled back.
        Assert.True(await work.Commit());
        await transaction.RollbackTransaction();
        // The tracked tokens are cleared so the rolled-back entity is not carried into the next
        // transaction.
        work.ClearChangeTracker<TemplateToken>(null);
        await transaction.BeginTransaction();
        repo.Add(Token("kept"));
        await work.Commit();
        await transaction.CommitTransaction();

        // With nothing pending, Commit returns false.
        Assert.False(await work.Commit());
        Assert.Equal(["kept"], db.Context.TemplateTokens.AsNoTracking().Select(t => t.Token));
    }

    [Fact]
    public void ClearChangeTrackerOneOnRepositoryAllOnUnitOfWork()
    {
        using var db = new TestDb();
        var repo = db.Get<ITemplateTokenRepository>();
        TemplateToken a = Token("a"), b = Token("b"), c = Token("c");
        repo.AddRange([a, b, c]);

        // The repository detaches only the given entity, while the unit-of-work call below
        // detaches everything, not just b.
        repo.ClearChangeTracker(a);
        Assert.Equal([b, c], repo.ChangeTracker.Entries<TemplateToken>().Select(e => e.Entity));
        db.Get<IUnitOfWork>().ClearChangeTracker(b);
        Assert.Empty(repo.ChangeTracker.Entries());
    }

    [Fact]
    public async Task FailedSaveLogsTruncationRiskAndRethrows()
    {
        // The model sets no column length, so this container gives the token one.
        using var connection = new SqlServerStandIn();
        using var provider = new ServiceCollection().AddValdaRiaDbContext(o => o.UseSqlite(connection).ReplaceService<IModelCustomizer, TokenLength>()).BuildServiceProvider();
        provider.GetRequiredService<ValdaRiaDbContext>().Database.EnsureCreated();
        var repo = provider.GetRequiredService<ITemplateTokenRepository>();
        repo.Add(Token("short", 1));
        repo.SaveChanges();
        repo.ChangeTracker.Clear();
        // Id 1 is already stored, so this batch cannot be saved; SQLite does not enforce the
        // length of 6 itself.
        repo.AddRange([Token("long token", 1), Token("short", 2)]);

        // Console.Error is captured, then restored in finally, so the report can be read and later
        // tests write to the real stream.
        var (error, log) = (Console.Error, new StringWriter());
        Console.SetError(log);
        try
        {
            await Assert.ThrowsAsync<DbUpdateException>(repo.SaveChangesAsync);
        }
        finally
        {
            Console.SetError(error);
        }
        // The report names the 10-character token against the limit of 6, and one line flags the
        // truncation risk.
        Assert.Single(log.ToString().Split('\n'), l => l.Contains("'TemplateToken' Property 'Token' exceeds max length of 6. Actual length: 10"));
        Assert.Single(log.ToString().Split('\n'), l => l.Contains("truncation"));
    }

    /// <summary>
    /// TokenLength lets the base customizer apply the context's model first, then adds a
    /// six-character limit to Token.
    /// </summary>
    private class TokenLength(ModelCustomizerDependencies dependencies) : RelationalModelCustomizer(dependencies)
    {
        public override void Customize(ModelBuilder modelBuilder, DbContext context)
        {
            base.Customize(modelBuilder, context);
            modelBuilder.Entity<TemplateToken>().Property(t => t.Token).HasMaxLength(6);
        }
    }
}
