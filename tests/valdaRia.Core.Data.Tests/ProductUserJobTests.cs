/*
 * Tests the product, template-token, user-authorization and user repositories against a TestDb.
 * Each test seeds rows through JobRows, resolves a repository with Get, and reads the stored rows
 * back with AsNoTracking, so the asserts see what was saved rather than tracked instances.
 * Together they pin how a form's booleans are packed into WorkingFlag and how an update replaces
 * the tokens of one company/template key. They also show how the InActive methods either flip a
 * flag or write a given value, and which calls return false when no row matches.
 */
using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;
using Xunit;

namespace valdaRia.Core.Data.Tests;

/// <summary>Products V1, template tokens, users and their product authorizations.</summary>
public class ProductUserJobTests
{
    /// <summary>
    /// With IsXml null and the four other options off, the flag is 1, so XML counts as on unless it
    /// is explicitly false. With IsXml false and PDF, PDF/A-3, signing and printing all on, the
    /// flag is 30. The number 7 comes back as TemplateNo "0007", padded to four digits.
    /// </summary>
    [Theory]
    [InlineData(null, false, 1)]
    [InlineData(false, true, 30)]
    public async Task AddProductPacksTheFlagsWithXmlOnUnlessOff(bool? xml, bool others, int flag)
    {
        using var db = new TestDb();
        var form = new ProductViewModel { CompanyCode = "A", ProductCode = "P", IsXml = xml, IsPdf = others, IsPdfa3 = others, IsSigning = others, IsPrinting = others };
        Assert.True(await db.Get<IProductRepository>().AddProduct(form, "admin", 7));

        var p = db.Context.Products.AsNoTracking().Single();
        Assert.Equal((flag, "0007", true, "admin"), (p.WorkingFlag, p.TemplateNo, p.IsActive, p.CreatedBy));
    }

    [Fact]
    public async Task UpdateProductCopiesTheFormAndTokenOfItsKey()
    {
        using var db = new TestDb();
        var a2 = JobRows.Token("a2", "A");
        a2.TemplateNo = "0002";
        db.Seed(JobRows.Product("A", "P"), JobRows.Product("A", "P", "0002"), JobRows.Product("B", "P"), JobRows.Token("a1", "A"), a2, JobRows.Token("b1", "B"));
        var repo = db.Get<IProductRepository>();
        var form = new ProductViewModel { CompanyCode = "B", ProductCode = "P", TemplateNo = "0001", ProductName = "Invoice", IsPdf = true, ExternalSftppassword = "pw", ExternalSftppath = "/in", TemplateTokens = [new TemplateTokenItem { Token = "new" }] };

        // This B/0001 update ends with WorkingFlag 3: IsXml null gives 1, as in the test above,
        // and IsPdf adds 2.
        Assert.True(await repo.UpdateProduct(form, "editor"));
        (form.CompanyCode, form.TemplateNo, form.TemplateTokens) = ("A", "0002", [new TemplateTokenItem { Token = "new2" }]);
        Assert.True(await repo.UpdateProduct(form, "editor2"));
        // A null form is rejected with false and changes nothing.
        Assert.False(await repo.UpdateProduct(null, "editor"));
        // A/0001 keeps its seeded flag 0 and empty ModifiedBy, so neither update reached a
        // neighbouring key that shares product code P.
        Assert.Equal(["A0001 0 ", "A0002 3 editor2", "B0001 3 editor"], db.Context.Products.AsNoTracking().OrderBy(p => p.CompanyCode).ThenBy(p => p.TemplateNo)
            .AsEnumerable().Select(p => $"{p.CompanyCode}{p.TemplateNo} {p.WorkingFlag} {p.ModifiedBy}"));
        // Ordered by company then template, the old tokens of the two updated keys (a2, b1) have
        // been replaced by the forms' tokens, while a1 is untouched.
        Assert.Equal(["a1", "new2", "new"], db.Context.TemplateTokens.AsNoTracking().OrderBy(t => t.CompanyCode).ThenBy(t => t.TemplateNo).Select(t => t.Token));
        (form.CompanyCode, form.TemplateNo, form.TemplateTokens) = ("A", "0001", [new TemplateTokenItem { Token = "x1" }, new TemplateTokenItem { Token = "x2" }]);
        // Here a key that held one token gets two: the check below expects exactly x1 and x2 in
        // insertion order, so the old a1 row does not survive.
        Assert.True(await repo.UpdateProduct(form, "editor3"));
        Assert.Equal(["x1", "x2"], db.Context.TemplateTokens.AsNoTracking().Where(t => t.CompanyCode == "A" && t.TemplateNo == "0001").OrderBy(t => t.Id).Select(t => t.Token));
        // The SFTP password from the first form is stored on the B product.
        Assert.Equal("pw", db.Context.Products.AsNoTracking().Single(p => p.CompanyCode == "B").ExternalSftppassword);
    }

    [Fact]
    public async Task UpdateProductInActiveTogglesProductAndTokens()
    {
        using var db = new TestDb();
        db.Seed(JobRows.Product("A", "P"), JobRows.Token("t", "A"), JobRows.Token("q", "A", "Q"));
        var repo = db.Get<IProductRepository>();

        // No product exists for company B, so the call returns false.
        Assert.False(await repo.UpdateProductInActive(new ProductViewModel { CompanyCode = "B", ProductCode = "P" }, "u"));
        Assert.True(await repo.UpdateProductInActive(new ProductViewModel { CompanyCode = "A", ProductCode = "P" }, "u"));
        Assert.False(db.Context.Products.AsNoTracking().Single().IsActive);
        // Only the token of product P is switched off; token q, seeded for product Q under the
        // same company, stays active.
        Assert.Equal([true, false], db.Context.TemplateTokens.AsNoTracking().OrderBy(t => t.Token).Select(t => t.IsActive));
    }

    [Fact]
    public async Task ProductLookupsAndCompanyFlag()
    {
        using var db = new TestDb();
        var p2 = JobRows.Product("A", "P", "0002");
        (p2.SubDomain, p2.CompanyProfileCode) = ("shop", "B1");
        db.Seed(JobRows.Product("A", "P"), p2, JobRows.Product("B", "Q"));
        var repo = db.Get<IProductRepository>();

        // GetProductDetailByCompany takes the product code before the company. Without a template
        // number it returns the 0001 row, while the other lookups find the 0002 row by key,
        // subdomain or profile code.
        Assert.Equal(["0002", "0002", "0002", "0002", "0001"], new[] {
            (await repo.GetCompanyProductByKey("A", "P", "0002")).TemplateNo, (await repo.GetProductBySubDomain("shop")).TemplateNo,
            (await repo.GetProductByCompanyProfileCode("A", "B1")).TemplateNo, (await repo.GetProductDetailByCompany("P", "A", "0002")).TemplateNo,
            (await repo.GetProductDetailByCompany("P", "A")).TemplateNo });
        Assert.Equal("B", (await repo.GetProductByCodeAsync("Q")).CompanyCode);
        // Both templates of P plus the Q product make three rows.
        Assert.Equal(3, (await repo.GetByCodeAsync(["P", "Q"])).Count);
        // An empty code list yields null rather than an empty list.
        Assert.Null(await repo.GetByCodeAsync([]));

        // The flag is written as given, even null, and the call returns true because company A has
        // products; unknown company X gives false.
        Assert.True(await repo.UpdateProductInActiveByCompanyCode("A", "u", null));
        Assert.False(await repo.UpdateProductInActiveByCompanyCode("X", "u", false));
        Assert.Equal([null, null], (await repo.GetProductByCompany("A")).Select(p => p.IsActive));
    }

    [Fact]
    public async Task TemplateTokenLookups()
    {
        using var db = new TestDb();
        var second = JobRows.Token("t2", "A", "P", active: false);
        second.TemplateNo = "0002";
        db.Seed(second, JobRows.Token("t1", "A"), JobRows.Token("t3", "B", "Q"));
        var repo = db.Get<ITemplateTokenRepository>();

        // GetTokenByKey finds t2 although it is inactive, and with a null template it still
        // returns t2 rather than t1. When a lookup misses, the company-code and first-token
        // methods return an empty string, not null.
        Assert.Equal(["t1", "t2", "t2", "t1", "A", "", "", "t3"], new[] {
            (await repo.GetByToken("t1")).Token, (await repo.GetTokenByKey("P", "0002")).Token, (await repo.GetTokenByKey("P", null)).Token,
            await repo.GetFirstTokenByCompanyCodeAsync("A"), await repo.GetCompanyCodeByTokenAsync("t2"), await repo.GetCompanyCodeByTokenAsync("x"),
            await repo.GetFirstTokenByCompanyCodeAsync("X"), (await repo.GetByProductCode("Q")).Token });
        // The count includes the inactive token.
        Assert.Equal(3, await repo.CountTemplateToken());
        // The result maps each product code to one token; product R has no token and is left out.
        Assert.Equal(["P:t2", "Q:t3"], (await repo.GetByProductCodes(["P", "Q", "R"])).Select(p => p.Key + ":" + p.Value.Token));
    }

    [Fact]
    public async Task TokenAddStartsActiveInActiveTogglesOrSets()
    {
        using var db = new TestDb();
        var repo = db.Get<ITemplateTokenRepository>();

        // A token passed in as inactive still comes back active from the add.
        Assert.True((await repo.AddTemplateToken(JobRows.Token("t", "A", active: false), "admin")).IsActive);
        // The token was active after the add, so this call leaves it inactive; an unknown token
        // returns false.
        Assert.True(await repo.UpdateTemplateTokenInActive("t", "u"));
        Assert.False(await repo.UpdateTemplateTokenInActive("x", "u"));
        Assert.False(db.Context.TemplateTokens.AsNoTracking().Single().IsActive);
        // The company-wide call writes the given value, so the token is active again.
        Assert.True(await repo.UpdateTemplateTokenInActiveByCompanyCode("A", "u", true));
        Assert.False(await repo.UpdateTemplateTokenInActiveByCompanyCode("X", "u", true));
        Assert.True(db.Context.TemplateTokens.AsNoTracking().Single().IsActive);
    }

    [Fact]
    public async Task AuthorizationCreatedOnceListedByUserOrProduct()
    {
        using var db = new TestDb();
        // The seeded authorization for v is inactive.
        db.Seed(JobRows.Auth("v", "P2", active: false));
        var repo = db.Get<IUserAuthorizationRepository>();

        Assert.True(await repo.CreateUserAuthorization("u", "P1", "Sales", "admin"));
        // The second create for user u, on product P2, returns false and adds nothing, as the next
        // line shows only P1 for u.
        Assert.False(await repo.CreateUserAuthorization("u", "P2", "Sales", "admin"));
        Assert.Equal(["P1"], (await repo.GetByUserId("u")).Select(a => a.ProductCode));
        // GetByUserId leaves out v's inactive row, yet GetByProductCode below counts it, giving 2.
        Assert.Empty(await repo.GetByUserId("v"));
        Assert.Equal(2, (await repo.GetByProductCode(["P1", "P2"])).Count);
    }

    [Fact]
    public async Task UpdateProductUserAuthorizationMovesOrRenames()
    {
        using var db = new TestDb();
        db.Seed(JobRows.Auth("u", "P1"), JobRows.Auth("u", "P2", active: false), JobRows.Auth("v", "P1"), JobRows.Auth("w", "A1"), JobRows.Auth("w", "A2"));
        var repo = db.Get<IUserAuthorizationRepository>();

        // Move wraps one ProductUserAuth in a batch, so each call changes a single authorization.
        Task<bool> Move(string user, string from, string to, string section) =>
            repo.UpdateProductUserAuthorization([new ProductUserAuth { UserId = user, PreviusProductCode = from, ProductCode = to, SectionName = section }], "admin");

        Assert.True(await Move("u", "P1", "P2", "S"));
        Assert.True(await Move("v", "P1", "P3", "S"));
        Assert.True(await Move("u", "P2", "P2", "T"));
        Assert.True(await repo.UpdateProductUserAuthorization([new ProductUserAuth { UserId = "w", PreviusProductCode = "A1", ProductCode = "B1" },
            new ProductUserAuth { UserId = "w", PreviusProductCode = "A2", ProductCode = "B2" }], "admin"));

        // Each move keeps the old row but marks it inactive, and makes the new product code active
        // with the section. u's inactive P2 row is reused, since u still has only two rows, while
        // v gets a new P3 row. Moving P2 to P2 with section T only replaces the section, and the
        // batch for w moves both of its rows in one call.
        Assert.Equal(["u P1 False ", "u P2 True T", "v P1 False ", "v P3 True S", "w A1 False ", "w A2 False ", "w B1 True ", "w B2 True "], db.Context.UserAuthorizations.AsNoTracking()
            .OrderBy(a => a.UserId).ThenBy(a => a.ProductCode).AsEnumerable().Select(a => $"{a.UserId} {a.ProductCode} {a.IsActive} {a.SectionName}"));
    }

    [Fact]
    public async Task AuthorizationInActiveTogglesOrSets()
    {
        using var db = new TestDb();
        db.Seed(JobRows.Auth("u", "P1"), JobRows.Auth("u", "P2", active: null));
        var repo = db.Get<IUserAuthorizationRepository>();
        // Flags reads IsActive in insertion order.
        bool?[] Flags() => db.Context.UserAuthorizations.AsNoTracking().OrderBy(a => a.Id).Select(a => a.IsActive).ToArray();

        Assert.True(await repo.UpdateUserAuthorizationInActive(new UserAuthorization { UserId = "u" }, "admin"));
        // The per-user call turned the active row off and left the null row null rather than
        // flipping it.
        Assert.Equal([false, null], Flags());
        // The ByUserId variant writes the given value to every row of the user, the null one
        // included.
        Assert.True(await repo.UpdateUserAuthorizationInActiveByUserId("u", "admin", true));
        Assert.Equal([true, true], Flags());
    }

    [Fact]
    public async Task UserLookupsIncludeTheCompany()
    {
        using var db = new TestDb();
        db.Seed(JobRows.Company("A"), JobRows.User("u1"), JobRows.User("u2", active: false));
        var repo = db.Get<IUserRepository>();

        // Both lookups load CompanyCodeNavigation, and GetSystemUserByIdAsync also returns the
        // inactive u2.
        Assert.Equal("A Co", (await repo.GetUserByIdAsync("u1")).CompanyCodeNavigation.CompanyName);
        Assert.Equal("A Co", (await repo.GetSystemUserByIdAsync("u2")).CompanyCodeNavigation.CompanyName);
        // The id-list lookup returns the inactive u2, skips the id with no user, and the company
        // list below counts both users.
        Assert.Equal(["u2"], (await repo.GetUserByIdsAsync(["u2", "x"])).Select(u => u.UserId));
        Assert.Equal(2, (await repo.GetAllUserByCompany("A")).Count);
        // An unknown id gives null.
        Assert.Null(await repo.GetUserByIdAsync("x"));
    }

    [Fact]
    public async Task UserUpdates()
    {
        using var db = new TestDb();
        db.Seed(JobRows.Company("A"), JobRows.User("u"));
        var repo = db.Get<IUserRepository>();

        Assert.True(await repo.UpdateUserInActive(new User { UserId = "u" }, "admin"));
        Assert.True(await repo.UpdateUserInfo(new User { UserId = "u", DisplayName = "Nok" }, "admin"));
        Assert.True(await repo.UpdateUserLanguage(new User { UserId = "u", LanguageId = 2 }, "admin"));
        await repo.UpdateLastLoginAsync("u", new DateTime(2024, 5, 1));
        // Updating an unknown user returns false.
        Assert.False(await repo.UpdateUserInfo(new User { UserId = "x" }, "admin"));

        var u = db.Context.Users.AsNoTracking().Single();
        // All four updates landed on the one row: the user seeded active is now inactive, and
        // ModifiedBy records the caller.
        Assert.Equal((false, "Nok", 2L, new DateTime(2024, 5, 1), "admin"), (u.IsActive, u.DisplayName, u.LanguageId, u.DateLastLogin, u.ModifiedBy));
        // The company-wide call writes the given value, so the user is active again.
        Assert.True(await repo.UpdateUserInActiveByCompanyCode("A", "admin", true));
        Assert.True((await repo.GetAllUserByCompany("A")).Single().IsActive);
    }
}
