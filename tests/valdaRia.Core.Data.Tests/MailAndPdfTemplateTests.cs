/*
 * Exercises the email and PDF template repositories, mostly how they choose among templates and
 * their versioned per-language contents. Each content's subject or body is its language code plus
 * version, like th2, so assertions show which version was chosen. MailTemplate marks a template
 * active only when its creation day is after the first. The PDF tests check that the latest
 * template and its latest active content win, and that a missing language falls back to another.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;
using Xunit;

namespace valdaRia.Core.Data.Tests;

public class MailAndPdfTemplateTests
{
    /// <summary>
    /// The subject encodes language and version; for example, Mail(6, "th", 2) has subject th2.
    /// </summary>
    private static EmailTemplateContent Mail(int display, string language, int version, bool active = true) =>
        new() { DisplayTemplateId = display, LanguageCode = language, Version = version, IsActive = active, Subject = language + version };

    /// <summary>
    /// The condition day &gt; 1 makes only a day-1 template inactive.
    /// </summary>
    private static EmailTemplate MailTemplate(string name, int day, params EmailTemplateContent[] contents) =>
        new() { CompanyCode = "C1", TemplateName = name, IsActive = day > 1, DateCreated = new(2024, 1, day), EmailTemplateContents = contents };

    [Fact]
    public async Task EmailTemplatesContentsAndSettings()
    {
        using var db = new TestDb();
        // Templates new and old both use display id 5. Main's display 6 has th1, th2, an inactive
        // th3 and en1, and off's only content is inactive. Template a under C2 holds displays 8
        // and 9, and template id 3 resolves to main.
        db.Seed(MailTemplate("old", 1, Mail(5, "th", 1)), MailTemplate("new", 2, Mail(5, "th", 1)), MailTemplate("main", 3, Mail(6, "th", 1), Mail(6, "th", 2), Mail(6, "th", 3, false), Mail(6, "en", 1)),
            MailTemplate("off", 4, Mail(7, "th", 1, false)), new EmailTemplate { CompanyCode = "C2", TemplateName = "a", EmailTemplateContents = [Mail(8, "th", 1), Mail(9, "th", 1)] },
            new EmailTemplateSetting { CompanyProfileId = "CP", DocumentCode = "T02", EmailTemplateId = 3 }, new EmailTemplateSetting { CompanyProfileId = "CP", DocumentCode = "T01" });
        var repo = db.Get<IEmailTemplateRepository>();
        var contents = db.Get<IEmailTemplateContentRepository>();
        var settings = db.Get<IEmailTemplateSettingRepository>();

        // The expected list is in name order, not seed order.
        Assert.Equal(["a", "main", "new", "off", "old"], (await repo.GetAllAsync()).Select(t => t.TemplateName));
        var list = await repo.GetByCompanyCodeAsync("C1");
        // Inactive old is left out, and so is off, whose only content is inactive. Main keeps th2
        // and en1, dropping the older th1 and the inactive th3.
        Assert.Equal("main:th2,en1 new:th1", string.Join(" ", list.Select(t => t.TemplateName + ":" + string.Join(",", t.EmailTemplateContents.Select(c => c.Subject)))));
        Assert.Equal("main", (await repo.GetByTemplateIdAsync(3)).TemplateName);
        Assert.Null(await repo.GetByTemplateIdAndCompanyCodeAsync(3, "C2"));
        Assert.Equal(["en1", "th2"], (await repo.GetByDisplayTemplateIdAndCompanyCodeAsync(6, "C1")).EmailTemplateContents.Select(c => c.Subject).Order());
        // Display 7 has only an inactive content, so nothing is found.
        Assert.Null(await repo.GetByDisplayTemplateIdAndCompanyCodeAsync(7, "C1"));
        // The ForUpdate variant loads all four display-6 contents, including inactive and older
        // versions.
        Assert.Equal(4, (await repo.GetByDisplayTemplateIdAndCompanyCodeForUpdateAsync(6, "C1")).EmailTemplateContents.Count);
        // For display 5 both variants return new, not the inactive old template.
        Assert.Equal(("new", "new"), ((await repo.GetByDisplayTemplateIdAndCompanyCodeAsync(5, "C1")).TemplateName, (await repo.GetByDisplayTemplateIdAndCompanyCodeForUpdateAsync(5, "C1")).TemplateName));
        await repo.GetByDisplayTemplateIdAndCompanyCodeForUpdateAsync(8, "C2");
        Assert.Single((await repo.GetByDisplayTemplateIdAndCompanyCodeForUpdateAsync(9, "C2")).EmailTemplateContents);
        // Loading template a once for display 8 and once for display 9 yields only that display's
        // content each time. Saving afterwards still leaves both contents stored.
        await db.Context.SaveChangesAsync();
        Assert.Equal(2, db.Context.Set<EmailTemplateContent>().Count(c => c.DisplayTemplateId >= 8));
        var count = await repo.GetTemplateCountByCompanyCodeAsync("C1");
        // C1 has four templates, three of them active by the template flag; off counts as active
        // even though its content is inactive.
        Assert.Equal((4, 3), (count.TotalTemplate, count.ActiveTemplate));

        Assert.Equal("th1", (await contents.GetByIdAsync(1)).Subject);
        Assert.Equal("th2", (await contents.GetByDisplayTemplateIdAndLanguageCodeAsync(6, "th")).Subject);
        // Passing false returns the inactive th3 instead of the active latest th2.
        Assert.Equal("th3", (await contents.GetByDisplayTemplateIdAndLanguageCodeAsync(6, "th", false)).Subject);
        // Settings come back T01 then T02, although T02 was seeded first.
        Assert.Equal(["T01", "T02"], (await settings.GetByCompanyProfileIdAsync("CP")).Select(s => s.DocumentCode));
        Assert.Equal(3, (await settings.GetByCompanyProfileIdAndDocumentCodeAsync("CP", "T02")).EmailTemplateId);
    }

    private static PdfTemplateContent Pdf(int display, string language, int version, bool active = true) =>
        new() { DisplayTemplateId = display, LanguageCode = language, Version = version, IsActive = active, Content = language + version };

    [Fact]
    public async Task PdfTemplatesByCompanyAndSettings()
    {
        using var db = new TestDb();
        db.Seed(new PdfTemplate { CompanyCode = "C1", TemplateName = "old", DateCreated = new(2024, 1, 1), PdfTemplateContents = [Pdf(5, "th", 1)] },
            new PdfTemplate { CompanyCode = "C1", TemplateName = "new", DateCreated = new(2024, 1, 2), PdfTemplateContents = [Pdf(5, "th", 1), Pdf(5, "th", 2), Pdf(5, "th", 3, false)] },
            new PdfTemplateSetting { CompanyProfileId = "CP", CompanyCode = "C1", DocumentCode = "T01", PdfTemplateId = 2 });
        var settings = db.Get<IPdfTemplateSettingRepository>();

        // Only new, created later than old, is returned for C1, carrying just its latest active
        // content th2.
        var template = Assert.Single(await db.Get<IPdfTemplateRepository>().GetByCompanyCodeAsync("C1"));
        Assert.Equal("new:th2", template.TemplateName + ":" + Assert.Single(template.PdfTemplateContents).Content);
        Assert.Single(await settings.GetByCompanyProfileIdAsync("CP"));
        Assert.Equal(2, (await settings.GetByCompanyProfileIdAndDocumentCodeAsync("CP", "T01")).PdfTemplateId);
        Assert.Equal(2, (await settings.GetByCompanyCodeAndDocumentCodeAsync("C1", "T01")).PdfTemplateId);
    }

    /// <summary>
    /// C1's display 5 has en1, th1, th2 and an inactive th3, with fr only under display 6; C2's
    /// display 5 has jp1 and an inactive fr2. English is found directly. For fr, C1 falls back to
    /// th2 rather than en1, and C2, which has no Thai content, falls back to jp1. C3 has no
    /// template, giving null.
    /// </summary>
    [Theory]
    [InlineData("en", "C1", "en1")]
    [InlineData("fr", "C1", "th2")]
    [InlineData("fr", "C2", "jp1")]
    [InlineData("fr", "C3", null)]
    public async Task PdfContentLanguageFallback(string language, string company, string? expected)
    {
        using var db = new TestDb();
        db.Seed(new PdfTemplate { CompanyCode = "C1", PdfTemplateContents = [Pdf(5, "en", 1), Pdf(5, "th", 1), Pdf(5, "th", 2), Pdf(5, "th", 3, false), Pdf(6, "fr", 1)] },
            new PdfTemplate { CompanyCode = "C2", PdfTemplateContents = [Pdf(5, "jp", 1), Pdf(5, "fr", 2, false)] });

        var content = await db.Get<IPdfTemplateRepository>().GetActiveTemplateContentByTemplateIdAndLanguageAsync(5, language, company);
        Assert.Equal(expected, content?.Content);
    }
}
