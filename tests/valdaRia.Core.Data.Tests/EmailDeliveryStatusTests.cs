/*
 * Tests the email and SMS delivery report repositories. Seeded adds job task E1 with details D1
 * (email status 2001) and D2 (none), followed by the given reports. Report defaults to document
 * D1, a send date of 5 January 2024, status 2001, the Unreachable message and a send count of 1.
 * Tests cover status updates by document or address, the error join across the three tables, which
 * reports are retried, the custom email domain setting and the SMS report lookup.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Domain.Core.Models;
using Xunit;

namespace valdaRia.Core.Data.Tests;

public class EmailDeliveryStatusTests
{
    /// <summary>
    /// The default report message; a report whose message differs from it is not picked for retry.
    /// </summary>
    private const string Unreachable = "ไม่สามารถเชื่อมต่อได้";

    private static EmailDeliveryReport Report(string email, int day = 5, string doc = "D1", int status = 2001, string message = Unreachable, int? count = 1, int? modified = null) =>
        new() { EtaxNo = "E1", DocumentNo = doc, EmailAddress = email, DateSent = new(2024, 1, day), StatusId = status, Message = message, SendCount = count,
            DateModified = modified == null ? null : new DateTime(2024, 1, modified.Value) };

    private static TestDb Seeded(params EmailDeliveryReport[] reports)
    {
        var db = new TestDb();
        db.Seed(new JobTask { EtaxNo = "E1", StatusId = 9999, DateCreated = new(2024, 1, 10) });
        db.Seed(new JobTaskDetail { EtaxNo = "E1", DocumentNo = "D1", EmailStatusId = 2001 }, new JobTaskDetail { EtaxNo = "E1", DocumentNo = "D2" });
        db.Seed(reports);
        return db;
    }

    [Fact]
    public async Task StatusUpdates()
    {
        // Both reports are for D1; b was sent later than a and neither has a send count yet.
        using var db = Seeded(Report("a", 1, count: null), Report("b", 2, count: null));
        var repo = db.Get<IEmailDeliveryReportRepository>();

        Assert.True(await repo.UpdateEmailStatusReport("E1", "D1", DeliveryStatus.Sending));
        Assert.True(await repo.UpdateEmailStatusReport("E1", "D1", DeliveryStatus.Completed, "done"));
        Assert.True(await repo.UpdateEmailStatusReport("E1", "D1", "a", DeliveryStatus.Sending));
        Assert.False(await repo.UpdateEmailStatusReport("E1", "D9", DeliveryStatus.Sending));
        Assert.False(await repo.UpdateEmailStatusReport("E1", "D1", "c", DeliveryStatus.Sending));

        var b = await repo.GetReportByETaxNoAndDocumentNo("E1", "D1", "b");
        // The two document-level calls are expected to land on b only, ending it with Completed's
        // status, message and completion time; Sending took its count from null to 1.
        Assert.Equal((2002, 1, "done", true, true), (b.StatusId, b.SendCount, b.Message, b.DateModified != null, b.DateCompleted != null));
        var a = await repo.GetReportByETaxNoAndDocumentNo("E1", "D1", "a");
        // a changed only through the address-level call, so it keeps its message and has no
        // completion time.
        Assert.Equal((2001, 1, Unreachable, true, false), (a.StatusId, a.SendCount, a.Message, a.DateModified != null, a.DateCompleted != null));
    }

    [Fact]
    public async Task ErrorJoin()
    {
        // b is for D2 with status 2002 and is not expected in the error list, while a (D1, 2001)
        // is, joined to its detail and job task.
        using var db = Seeded(Report("a"), Report("b", doc: "D2", status: 2002));
        var repo = db.Get<IEmailDeliveryReportRepository>();

        var rows = await repo.GetEmailDeliveryReportErrorAsync(new(2024, 1, 1), new(2024, 2, 1));
        Assert.Equal(["a:D1:E1"], rows.Select(r => $"{r.EmailDeliveryReport.EmailAddress}:{r.JobTaskDetail.DocumentNo}:{r.JobTask.EtaxNo}").Order());
        // a was sent on the 5th, before a range starting on the 10th, so nothing is returned.
        Assert.Empty(await repo.GetEmailDeliveryReportErrorAsync(new(2024, 1, 10), new(2024, 2, 1)));
    }

    [Fact]
    public async Task RetrySelectionRules()
    {
        // early is modified on the 7th and late on the 9th, many has count 11, old was sent on the
        // 1st, other has a different message and doc is for D2; only ok and early fit the range 3
        // to 8 January.
        using var db = Seeded(Report("ok"), Report("early", count: 10, modified: 7), Report("late", modified: 9), Report("many", count: 11),
            Report("old", 1), Report("other", message: "x"), Report("doc", doc: "D2"));
        var repo = db.Get<IEmailDeliveryReportRepository>();

        var rows = await repo.GetEmailDeliveriesToRetryAsync(10, new(2024, 1, 3), new(2024, 1, 8));
        Assert.Equal(["early", "ok"], rows.Select(r => r.EmailAddress).Order());
        // The first argument caps SendCount: with 10 early (10) stays, and with 1 only ok (1)
        // remains.
        Assert.Single(await repo.GetEmailDeliveriesToRetryAsync(1, new(2024, 1, 3), new(2024, 1, 8)));
    }

    [Fact]
    public async Task CustomEmailDomain()
    {
        using var db = new TestDb();
        var repo = db.Get<IEmailDeliveryReportV2Repository>();

        // A company without a stored setting still gets a setting object back.
        Assert.Equal("", (await repo.GetSettingByCompanyCode("C1")).Basic);
        Assert.True(await repo.UpdateCustomEmailDomain(new CreateCustomEmailModel { Basic = "b", Custom = " c " }, "C1"));
        Assert.Equal("c", (await repo.GetSettingByCompanyCode("C1")).Custom);
        // The second update overwrites the same row, and the blank custom domain is trimmed to
        // nothing.
        Assert.True(await repo.UpdateCustomEmailDomain(new CreateCustomEmailModel { Basic = "b2", Custom = " " }, "C1"));

        var row = Assert.Single(db.Context.CompanyCustomEmailDomains);
        Assert.Equal(("b2", "", true), (row.BasicDomain, row.EmailDomain, row.DateModified != null));
    }

    [Fact]
    public async Task SmsReportMatchesEveryField()
    {
        using var db = new TestDb();
        db.Seed(new SmsdeliveryReport { EtaxNo = "E1", CompanyCode = "C1", ProductCode = "P", TemplateNo = "1", DocumentNo = "D1", SmstelNo = "081", StatusId = 2002 });
        var repo = db.Get<ISmsDeliveryReportRepository>();

        Assert.Equal(2002, (await repo.GetSmsReport("E1", "C1", "P", "1", "D1", "081")).StatusId);
        // All six keys must match, so a different phone number finds no report.
        Assert.Null(await repo.GetSmsReport("E1", "C1", "P", "1", "D1", "082"));
    }
}
