/*
 * Tests the company repositories (V1 and V2), storage providers and API keys against a fresh
 * TestDb in each test. JobRows builds seed rows with only the columns the assertions read: every
 * user belongs to company A, and products and tokens use template 0001. Tests call the repository
 * and then read rows back through db.Context, using AsNoTracking where the stored values must be
 * seen rather than the tracked instances. They cover system user creation, cascading deactivation,
 * lookups that skip inactive companies, and code generation.
 */
using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Domain.Core.Models;
using Xunit;

namespace valdaRia.Core.Data.Tests;

/// <summary>Rows the job tests seed, with the columns the tests read.</summary>
internal static class JobRows
{
    /// <summary>
    /// Each company gets a new GuId, so Guid lookups can tell seeded companies apart.
    /// </summary>
    public static Company Company(string code, bool active = true) => new Company { CompanyCode = code, CompanyName = code + " Co", IsActive = active, GuId = Guid.NewGuid() };
    public static User User(string id, bool? active = true) => new User { UserId = id, CompanyCode = "A", IsActive = active };
    public static Product Product(string company, string code, string template = "0001") => new Product { CompanyCode = company, ProductCode = code, TemplateNo = template, IsActive = true };
    public static TemplateToken Token(string token, string company, string product = "P", bool? active = true) => new TemplateToken { Token = token, CompanyCode = company, ProductCode = product, TemplateNo = "0001", IsActive = active };
    public static UserAuthorization Auth(string user, string product, bool? active = true) => new UserAuthorization { UserId = user, ProductCode = product, IsActive = active };
}

/// <summary>Companies (V1, V2), their storage providers and API keys.</summary>
public class CompanyJobTests
{
    [Theory]
    [InlineData(null, 0)]
    [InlineData(true, 1)]
    public async Task AddCompanyAddsSystemUserForJobType(bool? jobType, int systemUsers)
    {
        using var db = new TestDb();
        // With JobType null no System user is added, and with JobType true exactly one is added
        // for the new company.
        Assert.True(await db.Get<ICompanyRepository>().AddCompany(new CreateUpdateCompanyViewModel { CompanyCode = "A", CompanyName = "Alpha", JobType = jobType }, "admin"));

        var c = db.Context.Companies.Single();
        // The new company is stored active, with CreatedBy set to the user name passed in.
        Assert.Equal(("Alpha", true, "admin"), (c.CompanyName, c.IsActive, c.CreatedBy));
        Assert.Equal(systemUsers, db.Context.Users.Count(u => u.CompanyCode == "A" && u.DisplayName == "System"));
    }

    [Fact]
    public async Task AddedCompaniesGetTheirOwnGuId()
    {
        using var db = new TestDb();
        var r = db.Get<ICompanyRepository>();
        await r.AddCompany(new CreateUpdateCompanyViewModel { CompanyCode = "A" }, "admin");
        await r.AddCompany(new CreateUpdateCompanyViewModel { CompanyCode = "B" }, "admin");

        var a = await r.GetGuidByCompanyCode("A");
        // AddCompany gives each company a non-empty GuId of its own, and GetByGuid finds the
        // company by that GuId.
        Assert.NotEqual(Guid.Empty, a);
        Assert.Equal("A", (await r.GetByGuid(a)).CompanyCode);
        Assert.NotEqual(a, await r.GetGuidByCompanyCode("B"));
    }

    [Fact]
    public async Task UpdateCompanyAddsOneSystemUser()
    {
        using var db = new TestDb();
        // The company starts inactive so that the update can be seen setting IsActive from the
        // form.
        db.Seed(JobRows.Company("A", active: false));
        var repo = db.Get<ICompanyRepository>();
        var form = new CreateUpdateCompanyViewModel { CompanyCode = "A", CompanyName = "New", JobType = true, IsActive = true, TaxId = "0105" };

        Assert.True(await repo.UpdateCompany(form, "editor"));
        // The second identical update must not add a second System user, as the Assert.Single
        // below checks.
        Assert.True(await repo.UpdateCompany(form, "editor"));
        // An unknown company code returns false and changes nothing.
        Assert.False(await repo.UpdateCompany(new CreateUpdateCompanyViewModel { CompanyCode = "X" }, "editor"));
        var c = db.Context.Companies.AsNoTracking().Single();
        Assert.Equal(("New", "0105", true, "editor"), (c.CompanyName, c.TaxId, c.IsActive, c.ModifiedBy));
        Assert.Single(db.Context.Users, u => u.DisplayName == "System");
    }

    [Fact]
    public async Task UpdateCompanyInActiveCascades()
    {
        using var db = new TestDb();
        // Company A owns the token t, the product P, the user u and u's authorization; token b
        // belongs to B and is the control row that must stay active.
        db.Seed(JobRows.Company("A"), JobRows.Company("B"), JobRows.Token("t", "A"), JobRows.Product("A", "P"), JobRows.User("u"), JobRows.Auth("u", "P"), JobRows.Token("b", "B"));
        var repo = db.Get<ICompanyRepository>();

        Assert.True(await repo.UpdateCompanyInActive("A", "admin"));
        Assert.False(await repo.UpdateCompanyInActive("X", "admin"));
        var c = db.Context;
        // Deactivating A sets A and each row tied to it to false, while B's token stays true.
        Assert.Equal([false, false, false, false, false, true], new[] { c.Companies.Find("A").IsActive, c.TemplateTokens.Single(t => t.Token == "t").IsActive,
            c.Products.Single().IsActive, c.Users.Single().IsActive, c.UserAuthorizations.Single().IsActive, c.TemplateTokens.Single(t => t.Token == "b").IsActive });
        // A second call on the now inactive company still returns true and makes it active again,
        // which the no-tracking read checks.
        Assert.True(await repo.UpdateCompanyInActive("A", "admin"));
        Assert.True(c.Companies.AsNoTracking().Single(x => x.CompanyCode == "A").IsActive);
    }

    [Fact]
    public async Task LookupsFindActiveCompaniesOnly()
    {
        using var db = new TestDb();
        // A is active and has no TenantId, while B is inactive and has a tenant, so each lookup
        // below is run against both.
        Company a = JobRows.Company("A"), b = JobRows.Company("B", active: false);
        (a.CustomerCode, a.RefClientId, b.CustomerCode, b.RefClientId, b.TenantId) = ("C1", 7, "C2", 8, Guid.NewGuid());
        db.Seed(a, b);
        var r = db.Get<ICompanyRepository>();

        // GetActiveCompanyAsync projects Code and Name and lists only A.
        Assert.Equal("A A Co", string.Join(" ", (await r.GetActiveCompanyAsync()).Select(c => $"{c.Code} {c.Name}")));
        // GetCompanyByTenantId(null) matches A because A's tenant was never set.
        Assert.Equal(["A", "A", "A", "A", "A"], new[] { await r.GetByCompanyCode("A"), await r.GetByCustomerCodeAsync("C1"), await r.GetByGuid(a.GuId),
            await r.GetByRefClientId(7), (await r.GetCompanyByTenantId(null)).Single() }.Select(c => c.CompanyCode));
        // The same lookups return null for the inactive B.
        Assert.All([await r.GetByCompanyCode("B"), await r.GetByCustomerCodeAsync("C2"), await r.GetByGuid(b.GuId), await r.GetByRefClientId(8)], Assert.Null);
        // For an inactive company the Guid lookup returns Guid.Empty rather than its GuId.
        Assert.Equal((a.GuId, Guid.Empty), (await r.GetGuidByCompanyCode("A"), await r.GetGuidByCompanyCode("B")));
        Assert.Empty(await r.GetCompanyByTenantId(b.TenantId));
        // GetAllCompaniesAsync counts both companies, including the inactive one.
        Assert.Equal(2, (await r.GetAllCompaniesAsync()).Count);
    }

    [Fact]
    public async Task GetBySubDomainFallsBackToAProduct()
    {
        using var db = new TestDb();
        var a = JobRows.Company("A");
        var product = JobRows.Product("B", "P");
        (a.SubDomain, product.SubDomain) = ("alpha", "shop");
        db.Seed(a, JobRows.Company("B"), product);
        var repo = db.Get<ICompanyRepository>();

        Assert.Equal("A", (await repo.GetBySubDomain("alpha")).CompanyCode);
        // shop is the subdomain of a product, not of a company, so the lookup resolves it to the
        // company that owns product P.
        Assert.Equal("B", (await repo.GetBySubDomain("shop")).CompanyCode);
        Assert.Null(await repo.GetBySubDomain("none"));
    }

    [Theory]
    [InlineData("0105", 0, true)]
    [InlineData("9", 7, true)]
    [InlineData("9", 0, false)]
    public async Task IsCompanyExistByTaxIdPartOrRefClientId(string taxId, int refClientId, bool exists)
    {
        using var db = new TestDb();
        var a = JobRows.Company("A");
        (a.TaxId, a.RefClientId) = ("0105551234567", 7);
        db.Seed(a);

        Assert.Equal(exists, await db.Get<ICompanyV2Repository>().IsCompanyExist(taxId, refClientId, default));
    }

    [Theory]
    [InlineData("AB", "AB00003", 4)]
    [InlineData("", "GO00004", 5)]
    public async Task GetLastCompanyCodeAndIsExistCompanyByCodeSkipCodesInUse(string prefix, string code, int count)
    {
        using var db = new TestDb();
        // Three companies are seeded. With prefix AB the expected code AB00003 is free. With an
        // empty prefix the test expects GO codes, and GO00003 is already taken, so it expects
        // GO00004 and a count one higher.
        db.Seed(JobRows.Company("AB00000"), JobRows.Company("AB00002"), JobRows.Company("GO00003"));

        Assert.Equal((code, count), await db.Get<ICompanyV2Repository>().GetLastCompanyCode(prefix, default));
    }

    [Fact]
    public async Task UpdateCompanyForLineMessageFillsBlanks()
    {
        using var db = new TestDb();
        var b = JobRows.Company("B");
        (b.HashKey, b.SubDomain) = ("kept", "shop");
        db.Seed(JobRows.Company("A"), b);
        var repo = db.Get<ICompanyV2Repository>();

        // A has no HashKey or SubDomain, so both are filled, SubDomain with the company code; B
        // already has both and keeps them.
        Assert.True(await repo.UpdateCompanyForLineMessage("A", "key"));
        Assert.True(await repo.UpdateCompanyForLineMessage("B", "key"));
        Assert.False(await repo.UpdateCompanyForLineMessage("X", "key"));
        Assert.Equal(["A key A", "B kept shop"], db.Context.Companies.AsNoTracking().OrderBy(c => c.CompanyCode).Select(c => c.CompanyCode + " " + c.HashKey + " " + c.SubDomain));
    }

    [Fact]
    public async Task AddGetCertificateAndOnboarding()
    {
        using var db = new TestDb();
        // The seeded certificate is inactive, yet IsCertificateExist for A still returns true.
        db.Seed(new CompanyCertificate { CompanyCode = "A", IsActive = false });
        var repo = db.Get<ICompanyV2Repository>();

        await repo.AddCompanyAsync(JobRows.Company("A", active: false), default);
        // GetCompanyByCodeAsync also returns a company that was added inactive.
        Assert.Equal("A Co", (await repo.GetCompanyByCodeAsync("A", default)).CompanyName);
        Assert.Null(await repo.GetCompanyByCodeAsync("B", default));
        Assert.Equal((true, false), (await repo.IsCertificateExist("A", default), await repo.IsCertificateExist("B", default)));
        Assert.Equal((true, false), (await repo.UpdateOnboardingCompletion("A"), await repo.UpdateOnboardingCompletion("B")));
        var c = db.Context.Companies.AsNoTracking().Single();
        // Onboarding completion sets both the flag and its timestamp, and returns false for an
        // unknown company.
        Assert.True(c.OnboardingComplete == true && c.OnboardingCompletedAt != null);
    }

    [Fact]
    public async Task StorageProviders()
    {
        using var db = new TestDb();
        var repo = db.Get<ICompanyStorageProviderRepository>();
        // The change carries Id 99 but is applied to company A's existing row, which keeps Id 1.
        var change = new CompanyStorageProvider { Id = 99, CompanyCode = "A", Type = "S3", ConnectionString = "s3://a" };

        Assert.True(await repo.CreateAsync(new CompanyStorageProvider { CompanyCode = "A", Type = "Blob", IsActive = true }));
        Assert.True(await repo.UpdateAsync(change));
        Assert.False(await repo.UpdateAsync(new CompanyStorageProvider { Id = 98, CompanyCode = "B" }));
        var p = await repo.GetByCompanyCodeAsync("A", default);
        // IsActive comes from the change, where it is unset, so the stored row ends up false.
        Assert.Equal((1, "S3", "s3://a", false), (p.Id, p.Type, p.ConnectionString, p.IsActive));
        Assert.Null(await repo.GetByCompanyCodeAsync("B", default));
    }

    [Fact]
    public async Task ApiKeys()
    {
        using var db = new TestDb();
        db.Seed(new ApiKey { CompanyCode = "A", HashedKey = "old", IsActive = false });
        var repo = db.Get<IApiKeyRepository>();

        // CreateApiKey returns 1 here while the new key gets Id 2, since the seeded key holds Id
        // 1.
        Assert.Equal(1, await repo.CreateApiKey(new ApiKey { CompanyCode = "A", HashedKey = "h1", IsActive = true }));
        // Only the active key is counted; the inactive seeded key is not.
        Assert.Equal(1, await repo.IsApiKeyCountByCompanyCode("A"));
        Assert.Equal(["h1"], (await repo.GetAllActiveKeyByCompanyCode("A")).Select(k => k.HashedKey));
        // A lookup by token still finds an inactive key, while IsApiKeyExistsAsync below reports
        // it as absent.
        Assert.Equal(1, (await repo.GetApiKeyByTokenAsync("old")).Id);
        Assert.True(await repo.IsApiKeyExistsAsync("h1"));
        Assert.False(await repo.IsApiKeyExistsAsync("old"));
        // Deactivating the existing key returns 1 and an unknown Id returns 0, after which h1 no
        // longer counts as existing.
        Assert.Equal((1, 0), (await repo.InActiveApiKey(2), await repo.InActiveApiKey(9)));
        Assert.False(await repo.IsApiKeyExistsAsync("h1"));
    }
}
