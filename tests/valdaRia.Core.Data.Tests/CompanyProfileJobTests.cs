/*
 * Tests the company profile repository: adding a profile from a form with its defaults, updating
 * it without erasing fields the form leaves out, many lookups by code, tax id and tenant, LINE
 * LIFF and custom domain updates, and the auto-send date rule. Profile builds rows with BranchNo
 * equal to the code and a January 2024 creation day, so the day sets creation order. Codes joins
 * the returned codes with spaces, so one profile, a list and no match (an empty string) compare
 * the same way.
 */
using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Domain.Core.Models;
using Xunit;

namespace valdaRia.Core.Data.Tests;

public class CompanyProfileJobTests
{
    /// <summary>
    /// A larger day means a later creation date, which the lookups that sort by creation date
    /// depend on.
    /// </summary>
    private static CompanyProfile Profile(string code, string taxId, Guid tenant = default, bool active = true, int day = 1) =>
        new CompanyProfile { CompanyCode = code, TaxId = taxId, TenantId = tenant, IsActive = active, BranchNo = code, DateCreated = new DateTime(2024, 1, day) };

    /// <summary>
    /// With params, a single profile is wrapped in a collection; a null profile gives an empty code
    /// rather than an exception.
    /// </summary>
    private static string Codes(params IEnumerable<CompanyProfile> profiles) => string.Join(" ", profiles.Select(p => p?.CompanyCode));

    [Theory]
    [InlineData(AutoSendRdType.Custom, 5)]
    [InlineData(AutoSendRdType.NextDay, null)]
    public async Task AddProfileKeepsTheCustomDayForCustomOnly(AutoSendRdType type, int? day)
    {
        using var db = new TestDb();
        // SendRdCustomDay is always 5 in the form, but it is stored only when the type is Custom;
        // NextDay stores null.
        var form = new CompanyProfileViewModel { CompanyCode = "A", BranchCode = "00000", Address = "1 Road", ImageFile = new UploadFile { FileName = "logo.png" }, SendRdType = type, SendRdCustomDay = 5 };
        Assert.NotNull(await db.Get<ICompanyProfileRepository>().AddProfile(form, "admin"));

        var p = db.Context.CompanyProfiles.AsNoTracking().Single();
        // BranchCode is stored as BranchNo and Address as Address1; the country code, sender name
        // and active flag take the defaults shown.
        Assert.Equal(("00000", "1 Road", "TH", "valdaRia", "logo.png", true), (p.BranchNo, p.Address1, p.CountryCode, p.CustomSenderName, p.LogoFileName, p.IsActive));
        Assert.Equal(((int?)type, day), (p.AutoSendRdType, p.AutoSendRdCustomDay));
    }

    [Fact]
    public async Task UpdateProfileKeepsWhatIsNotSent()
    {
        using var db = new TestDb();
        var stored = Profile("A", "T1", active: false);
        (stored.LogoFileName, stored.AutoSendRdType, stored.AutoSendRdCustomDay) = ("old.png", 2, 4);
        db.Seed(stored);

        var p = await db.Get<ICompanyProfileRepository>().UpdateProfile(new CompanyProfileViewModel { CompanyProfileId = 1, CompanyName = "New" }, "editor");

        // Only the name is sent. The profile becomes active, the logo and auto-send settings keep
        // their stored values, and the empty sender name is filled with the default.
        Assert.Equal(("New", true, "old.png", 2, 4, "valdaRia"), (p.CompanyName, p.IsActive, p.LogoFileName, p.AutoSendRdType, p.AutoSendRdCustomDay, p.CustomSenderName));
    }

    [Fact]
    public async Task LookupsByCodeTaxIdAndTenant()
    {
        using var db = new TestDb();
        var company = JobRows.Company("A");
        var g = company.GuId;
        // All three profiles share tenant g. A1 and A2 share tax id T1, A2 is inactive and created
        // one day later, and B has no tax id.
        db.Seed(company, Profile("A1", "T1", g, day: 1), Profile("A2", "T1", g, active: false, day: 2), Profile("B", null, g));
        var r = db.Get<ICompanyProfileRepository>();

        // Some tax id lookups return A2 and others leave it out; only the active filtering
        // differs, since both rows share T1.
        Assert.Equal(["A1", "A2", "A2", "A1 A2", "A1", "A1", "A1 B", "A1 A2 B", "A1 A2 B", "A1 A2 B"], new[] {
            Codes(await r.GetByCompanyProfileId(1)), Codes(await r.GetByBranchNo("T1", "A2")), Codes(await r.GetCompanyByCodeAndTantIdAsync(g, "A2")),
            Codes(await r.GetByTaxId("T1")), Codes(await r.GetProfilesByTaxIdAsync("T1")), Codes(await r.GetbyTaxId("T1")),
            Codes(await r.GetByCompanyCode(["A1", "B"])), Codes(await r.GetByGuidAsync(g)), Codes(await r.GetByMainCompanyGuid(g)), Codes(await r.GetCompanyProfileByGuidAsync(g, false)) });
        // GetCompanyProfilesByCompanyCodeAsync is expected to list A2 first, the later-created
        // profile; an unknown code yields an empty list, which Codes turns into an empty string.
        Assert.Equal(["A1", "A1 A2", "A1 A2", "A1", "A2 A1", "A1 A2", "A1", ""], new[] {
            Codes(await r.GetProfileByTenantAndTaxId(g, "T1")), Codes(await r.GetProfilesByTenantAndTaxId(g, "T1")), Codes(await r.GetCompanyProfilesByTenantIdAndTaxIdAsync(g, "T1", true)),
            Codes(await r.GetCompanyProfileByTaxId("T1", "A")), Codes(await r.GetCompanyProfilesByCompanyCodeAsync("A")), Codes(await r.GetCompanyProfilesByMainCompanyCodeAsync("A", false)),
            Codes(await r.GetCompanyProfileByCompanyCodeAsync("A1", false)), Codes(await r.GetByCompanyCode("X")) });
        Assert.Equal(3, await r.GetCompanyProfileCountByMainCompanyGuid(g));
        Assert.True(await r.IsExistsByTenantId(g));
        // The second argument is a main company code, and A1 is a profile code, so nothing
        // matches.
        Assert.Null(await r.GetCompanyProfileByTaxId("T1", "A1"));
    }

    [Fact]
    public async Task LineLiffCertificateRequestAndCustomDomain()
    {
        using var db = new TestDb();
        db.Seed(Profile("A", "T1"), Profile("B", "T2"));
        var r = db.Get<ICompanyProfileRepository>();

        Assert.Equal("liff-123", (await r.UpdateLineLiff("A", "liff-123")).LineLiff);
        Assert.Null(await r.UpdateLineLiff("X", "liff-9"));
        // Searching with 123 finds the profile whose stored LIFF is liff-123.
        Assert.Equal("A", (await r.GetCompanyByLineLiff("123")).CompanyCode);
        Assert.True(await r.SetCerRequestStatus(1, true));
        await r.UpdateCustomDomainAsync("u", 1, "mail.a.com", "Alpha", true);
        await r.UpdateCustomDomainAsync("u", 2, "mail.b.com", "Beta");

        // Both profiles get a custom domain, but only profile 1, which was also given a
        // certificate request and the flag true, is returned.
        var p = Assert.Single(await r.GetProfileCustomDomainAsync());
        Assert.Equal(("mail.a.com", "Alpha", "notification", "u", true), (p.CustomDomain, p.CustomSenderName, p.CustomName, p.ModifiedBy, p.IsCerRequest));
        Assert.NotNull(p.DateCerRequest);
    }

    [Theory]
    [InlineData(1, null, "2024-04-20 15:30", "2024-04-19", "2024-04-21 01:00")]
    [InlineData(2, 5, "2024-04-20 15:30", "2024-04-19", "2024-04-25 01:00")]
    [InlineData(2, null, "2024-04-20 15:30", "2024-04-19", "2024-04-23 01:00")]
    [InlineData(3, null, "2024-04-25 15:30", "2024-04-19", "2024-05-10 01:00")]
    [InlineData(null, null, "2024-04-20 15:30", "2024-04-19", null)]
    [InlineData(1, null, "2024-04-05 15:30", "2024-03-30", "2024-04-10 01:00")]
    [InlineData(1, null, "2024-04-10 09:00", "2024-03-30", "2024-04-10 18:00")]
    [InlineData(2, 40, "2024-04-05 09:00", "2024-03-30", "2024-04-10 18:00")]
    [InlineData(1, null, "2024-04-11 09:00", "2024-03-30", "2024-04-12 01:00")]
    public void GetDateAutoSendRD(int? type, int? customDay, string now, string document, string expected)
    {
        // The date is computed from the profile passed in, so nothing is seeded. For a
        // current-month document, type 1 expects 01:00 the next day, type 2 expects the custom day
        // count ahead (3 when it is unset), type 3 expects the 10th of the next month, and no type
        // expects null. A document from the previous month expects a time on the 10th while now is
        // on or before it, and the usual next day after it.
        using var db = new TestDb();
        var profile = new CompanyProfile { AutoSendRdType = type, AutoSendRdCustomDay = customDay };

        var date = db.Get<ICompanyProfileRepository>().GetDateAutoSendRD(DateTime.Parse(now), DateTime.Parse(document), profile);

        Assert.Equal(expected == null ? null : DateTime.Parse(expected), date);
    }
}
