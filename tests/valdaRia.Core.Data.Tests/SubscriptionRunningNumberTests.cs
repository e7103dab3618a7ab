/*
 * Tests for the subscription and running-number repositories against a fresh seeded test database
 * per test. Subscription tests seed a company whose RefClientId 7 links an incoming plan's string
 * client id to company "A". They check insert, update, rejection and the active item lookup.
 * Running-number tests check prefix conflicts and the increment of end numbers.
 */
using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;
using Xunit;

namespace valdaRia.Core.Data.Tests;

public class SubscriptionRunningNumberTests
{
    /// <summary>
    /// Seeds company "A" with RefClientId 7; a plan for client "7" resolves to this company.
    /// </summary>
    private static TestDb WithCompany()
    {
        var db = new TestDb();
        var company = JobRows.Company("A");
        company.RefClientId = 7;
        db.Seed(company);
        return db;
    }

    /// <summary>
    /// Each detail string serves as both the detail id and its JSON, so one value identifies a
    /// detail and shows which JSON was kept.
    /// </summary>
    private static Subscription Plan(string refClientId, int smsCoin, params string[] details) => new Subscription
    {
        RefClientId = refClientId, PlanCode = "PRO", StatusId = 11001, SmsCoin = smsCoin,
        SubscriptionDetails = details.Select(d => new SubscriptionDetail { SubscriptionDetailId = d, CoinVolumeJson = d }).ToList()
    };

    [Fact]
    public async Task UpdateSubscriptionInsertsWithFreshIds()
    {
        using var db = WithCompany();
        var repo = db.Get<ISubscriptionV2Repository>();
        var incoming = Plan("7", 0, "{\"coin\":1}");
        incoming.SubscriptionId = "theirs";

        // A new subscription takes its company code from the client id. The SmsCoin read back is 2
        // even though the incoming plan had 0.
        Assert.True(await repo.UpdateSubscription(incoming));

        var s = await repo.GetSubscription("7");
        Assert.Equal(("A", "PRO", 2, "{\"coin\":1}"), (s.CompanyCode, s.PlanCode, s.SmsCoin, s.SubscriptionDetails.Single().CoinVolumeJson));
        // The incoming SubscriptionId is not stored; the repository gives the row its own id.
        Assert.NotEqual("theirs", s.SubscriptionId);
    }

    [Theory]
    [InlineData("old", "new", "new")]
    [InlineData(null, "new", "new")]
    [InlineData("old", null, null)]
    public async Task UpdateSubscriptionUpdatesItAndItsDetail(string stored, string incoming, string kept)
    {
        using var db = WithCompany();
        var existing = Plan("7", 5, stored == null ? [] : [stored]);
        (existing.SubscriptionId, existing.CompanyCode) = ("S1", "A");
        db.Seed(existing);
        var change = Plan("7", 0, incoming == null ? [] : [incoming]);
        change.PlanCode = "MAX";

        // The stored plan is updated in place, and an incoming SmsCoin of 0 leaves the stored 5
        // unchanged. The incoming detail replaces or adds the stored one; when there is no
        // incoming detail, none remains.
        Assert.True(await db.Get<ISubscriptionV2Repository>().UpdateSubscription(change));

        var s = db.Context.Set<Subscription>().AsNoTracking().Include(x => x.SubscriptionDetails).Single();
        Assert.Equal(("MAX", 5, kept), (s.PlanCode, s.SmsCoin, s.SubscriptionDetails.SingleOrDefault()?.CoinVolumeJson));
    }

    [Theory]
    [InlineData("seven")]
    [InlineData("8")]
    public async Task UpdateSubscriptionRefusesBadRefClientIdOrCompany(string refClientId)
    {
        using var db = WithCompany();
        var repo = db.Get<ISubscriptionV2Repository>();

        // "seven" is not a number and "8" matches no company; both return false and store nothing.
        Assert.False(await repo.UpdateSubscription(Plan(refClientId, 1)));
        Assert.Empty(db.Context.Set<Subscription>());
        Assert.Null(await repo.GetSubscription(refClientId));
    }

    [Fact]
    public async Task GetItemCodeByPlanCodeReadsActiveItems()
    {
        using var db = new TestDb();
        db.Seed(new SubscriptionDetailItem { PlanCode = "PRO", Type = 1, ItemCode = "OLD" }, new SubscriptionDetailItem { PlanCode = "PRO", Type = 1, ItemCode = "SMS", IsActive = 1 });
        var repo = db.Get<ISubscriptionV2Repository>();

        // Only the item with IsActive = 1 is returned, and a type with no item gives null.
        Assert.Equal("SMS", await repo.GetItemCodeByPlanCode("PRO", 1));
        Assert.Null(await repo.GetItemCodeByPlanCode("PRO", 2));
    }

    /// <summary>
    /// Builds a setting for company "A"; the day sets DateCreated in January 2024 so rows can
    /// differ in age.
    /// </summary>
    private static RunningNumberSetting Setting(string document, string prefix, int end = 0, bool active = true, int day = 1) =>
        new RunningNumberSetting { CompanyCode = "A", DocumentCode = document, Prefix = prefix, EndNumber = end, IsActive = active, DateCreated = new DateTime(2024, 1, day) };

    [Fact]
    public async Task RunningNumberSettingsAddUpdateList()
    {
        using var db = new TestDb();
        var repo = db.Get<IRunningNumberSettingRepository>();

        // AddRangeAsync returns the stored entities, so the first one can be changed and saved
        // with UpdateRangeAsync.
        var added = await repo.AddRangeAsync([Setting("T01", "INV"), Setting("T02", "RC")]);
        added[0].Prefix = "IV";
        await repo.UpdateRangeAsync([added[0]]);

        Assert.Equal(["IV", "RC"], (await repo.GetByCompanyCode("A")).Select(s => s.Prefix).Order());
        Assert.Empty(await repo.GetByCompanyCode("B"));
    }

    [Theory]
    [InlineData("A", "INV", "T02", true)]
    [InlineData("A", "INV", "T01", false)]
    [InlineData("A", "INV", null, false)]
    [InlineData("A", "OLD", "T02", false)]
    [InlineData("A", " ", "T02", false)]
    public async Task IsPrefixInUseByAnotherActiveDocument(string company, string prefix, string document, bool inUse)
    {
        using var db = new TestDb();
        // The only active prefix is "INV" on T01. INV is in use only when asked for another
        // document (T02); a null document, the inactive "OLD" and a blank prefix all return false.
        db.Seed(Setting("T01", "INV"), Setting("T01", "OLD", active: false));

        Assert.Equal(inUse, await db.Get<IRunningNumberSettingRepository>().IsPrefixInUseAsync(company, prefix, document));
    }

    [Theory]
    [InlineData(true, 100, 100, 101)]
    [InlineData(true, 1, 6, 7)]
    [InlineData(false, 1, 9, 10)]
    public async Task IncrementEndNumberNotBelowStartAt(bool active, int startAt, int first, int second)
    {
        using var db = new TestDb();
        // The day-1 row ends at 5 and the day-2 inactive row at 8.
        db.Seed(Setting("T01", "INV", end: 5, active: active, day: 1), Setting("T01", "INV", end: 8, active: false, day: 2));
        var repo = db.Get<IRunningNumberSettingRepository>();

        // When day 1 is active, its 5 becomes 6 and then 7, unless startAt is higher: a startAt of
        // 100 gives 100 and then 101. When both rows are inactive, 8 becomes 9 and then 10.
        Assert.Equal(first, await repo.IncrementEndNumberAsync("A", "T01", startAt));
        Assert.Equal(second, await repo.IncrementEndNumberAsync("A", "T01", startAt));
        // A document code with no setting returns 0.
        Assert.Equal(0, await repo.IncrementEndNumberAsync("A", "T09", startAt));
    }
}
