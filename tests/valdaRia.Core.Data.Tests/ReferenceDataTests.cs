/*
 * Tests the lookup, customer, D365 scenario, trader-registration, RD, log and history repositories
 * against a TestDb. Most tests seed rows, resolve repositories with Get and assert what each read
 * returns. They show which lookups skip inactive rows, which return null or an empty string on a
 * miss, and which throw on bad keys. Several tests clear the change tracker before reading, so
 * values come from the store rather than from tracked instances.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Domain.Core.Enums;
using valdaRia.Domain.Core.Events;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;
using Xunit;
using Cfg = valdaRia.Core.Data.Repository.Configuration;
using Version = valdaRia.Domain.Core.Models.Version;

namespace valdaRia.Core.Data.Tests;

/// <summary>Reference data, customers, D365 scenarios, RD, trader registrations and the logs written as they come.</summary>
public class ReferenceDataTests
{
    [Fact]
    public async Task LookupTables()
    {
        using var db = new TestDb();
        db.Seed(new Cfg { Id = 5, ParentId = 1000, Value = "a" }, new Cfg { Id = 6, Value = "b" }, new MasterType { Id = 1, Value = "x", IsActive = true },
            new MasterType { Id = 2, ParentId = 1, Value = "y" }, new MasterType { Id = 3, ParentId = 1, IsActive = true }, new Status { StatusId = 2001, StatusType = "Email" },
            new Status { StatusType = "Job" }, new Language { LanguageId = 1, IsActice = true }, new Language { LanguageId = 2 }, new Document { DocumentCode = "T01", EbXmlSymbol = "TIV" },
            new Document { DocumentCode = "T02", EbXmlSymbol = "" });
        var cfg = db.Get<IConfigurationRepository>();
        var types = db.Get<IMasterTypeRepository>();
        var languages = db.Get<ILanguageRepository>();
        var documents = db.Get<IDocumentRepository>();
        var cpa = db.Get<ICpaSettingRepository>();
        cpa.Add(new CpaSetting { Value = "v" });
        await cpa.SaveChangesAsync();

        // GetById finds row 5, which carries ParentId 1000, but returns null for row 6, which has
        // no parent; GetValueByIdAsync still reads row 6's value.
        Assert.Equal("a", (await cfg.GetById((ConfigType)5)).Value);
        Assert.Null(await cfg.GetById((ConfigType)6));
        Assert.Equal("b", await cfg.GetValueByIdAsync((ConfigType)6));
        // The default-config value comes from the active type 1. Type 2 is inactive and gives an
        // empty string, though GetTypeById below still returns it.
        Assert.Equal("x", await types.GetValueByDefaultConfigAsync((DefaultConfig)1, default));
        Assert.Equal("", await types.GetValueByDefaultConfigAsync((DefaultConfig)2, default));
        Assert.Equal("y", (await types.GetTypeById(2, default)).Value);
        // Of the two children of type 1, only the active one, 3, is listed.
        Assert.Equal(3, Assert.Single(await types.GetTypeByParentId(1, default)).Id);
        Assert.Equal(2001, Assert.Single(await db.Get<IStatusRepository>().GetByType(StatusType.Email)).StatusId);
        // Only language 1 has IsActice set, so the list has one entry and id 2 is not found.
        Assert.Single(await languages.GetAllLanguages());
        Assert.Null(await languages.GetLanguageById(2));
        Assert.Equal(2, documents.GetDocuments().Count);
        // T02 has an empty EbXmlSymbol and is left out of the RD-supported list.
        Assert.Equal(["T01"], documents.GetDocumentTypeRdSupported());
        // The CPA setting saved above got key 1 from the store.
        Assert.Equal("v", (await cpa.GetByIdAsync(1, false)).Value);
    }

    [Fact]
    public async Task VersionNewestRowIsOverwritten()
    {
        using var db = new TestDb();
        var repo = db.Get<IVersionRepository>();
        // With no version row, the update returns null.
        Assert.Null(await repo.UpdateVersion("9"));
        db.Seed(new Version { VersionNumber = "1", DateCreated = new(2024, 1, 1) }, new Version { VersionNumber = "2", DateCreated = new(2024, 2, 1) });

        // The newest row by DateCreated is version 2.
        Assert.Equal("2", (await repo.GetVersion()).VersionNumber);
        await repo.UpdateVersion("3");
        db.Context.ChangeTracker.Clear();
        // Updating overwrites the newest row in place: by Id the rows are 1 and 3, and no third
        // row is added.
        Assert.Equal(["1", "3"], db.Context.Versions.OrderBy(v => v.Id).Select(v => v.VersionNumber));
    }

    [Fact]
    public async Task CustomersAndD365Scenarios()
    {
        using var db = new TestDb();
        db.Seed(new Customer { CompanyCode = "C1", TaxId = "0105551" }, new Customer { CompanyCode = "C2", TaxId = "0105552" },
            new D365IntegrationScenario { CompanyCode = "C1", IntegrationScenarioId = 7, SubscriptionId = "S", CompanyProfileCode = "P", IsActive = true },
            new D365IntegrationScenario { CompanyCode = "C1", IntegrationScenarioId = 8, SubscriptionId = "S", CompanyProfileCode = "Q" });
        var repo = db.Get<ICustomerRepository>();
        var d365 = db.Get<ID365IntegrationScenarioRepository>();

        // Both seeded tax ids start with 0105, but only the C1 one is returned, so the partial
        // match is limited to the company.
        Assert.Single(await repo.GetBySomeTaxId("0105", "C1"));
        Assert.NotNull(await repo.AddCustomer(new Customer { CompanyCode = "C1", TaxId = "0105553" }));
        // GetAllCustomer spans companies: two seeded rows plus one added.
        Assert.Equal(3, (await repo.GetAllCustomer()).Count);
        Assert.True(await repo.UpdateCustomerByTaxId(new Customer { CompanyCode = "C1", TaxId = "0105551", EmailAddress = "b@x.th" }, null));
        // The tracker is cleared so GetByKey reads the saved email from the store.
        db.Context.ChangeTracker.Clear();
        Assert.Equal("b@x.th", (await repo.GetByKey("0105551", "C1")).EmailAddress);
        // An empty or null tax id throws ArgumentNullException. Updating a tax id that has no
        // customer throws InvalidOperationException.
        await Assert.ThrowsAsync<ArgumentNullException>(() => repo.GetByKey("", "C1"));
        await Assert.ThrowsAsync<ArgumentNullException>(() => repo.GetBySomeTaxId(null, "C1"));
        await Assert.ThrowsAsync<InvalidOperationException>(() => repo.UpdateCustomerByTaxId(new Customer { CompanyCode = "C1", TaxId = "1" }, null));

        // Both C1 scenarios are listed, although only scenario 7 is active.
        Assert.Equal(2, (await d365.GetByCompanyCode("C1", default)).Count);
        Assert.Equal("Q", (await d365.GetByScenarioId("C1", 8, default)).CompanyProfileCode);
        Assert.Equal(7, (await d365.GetBySubscription("S", "P", default)).IntegrationScenarioId);
        // The subscription lookup misses profile Q, whose scenario is the one not marked active.
        Assert.Null(await d365.GetBySubscription("S", "Q", default));
    }

    /// <summary>
    /// Trader builds an active registration stamped on the given day of January 2024.
    /// </summary>
    private static TraderRegistration Trader(string taxId, string profile, bool accepted, int day, string name = "A") =>
        new() { TaxId = taxId, CompanyName = name, ProfileCode = profile, IsAccepted = accepted, IsActive = true, Timestamp = new(2024, 1, day) };

    [Fact]
    public async Task TraderRegistrationsAndRdLookups()
    {
        using var db = new TestDb();
        db.Seed(new Company { CompanyCode = "C1", DateCreated = new(2024, 1, 1) }, Trader("111", "P1", true, 3), Trader("111", "P2", true, 2), Trader("111", "P3", false, 1),
            Trader("222", "P4", false, 1, "Beta"), new RdProfile { CompanyTaxId = "111", ProfileCode = "P1" },
            new RdDeliveryReport { ConversationId = "CV", StatusId = 1, DateModified = new(2024, 1, 2) }, new RdDeliveryReport { ConversationId = "CV", StatusId = 2, DateModified = new(2024, 1, 3) });
        var traders = db.Get<ITraderRegistrationRepository>();
        var profiles = db.Get<IRdProfileRepository>();
        var request = new ReportQueryXlsx { Keyword = "Bet" };

        // Tax id 111 has two accepted rows, P1 on the 3rd and P2 on the 2nd, and the lookup
        // returns P2. Tax id 222 has only an unaccepted row and gives null.
        Assert.Equal("P2", (await traders.GetTraderRegistrationByTaxId("111")).ProfileCode);
        Assert.Null(await traders.GetTraderRegistrationByTaxId("222"));
        // The profile-code lookup returns the row even though it was not accepted.
        Assert.Equal("222", (await traders.FindByProfileCodeAsync("P4")).TaxId);
        // Keyword Bet matches the company name Beta. With no StartDate, the call writes the
        // company's creation date, 1 January, into the request.
        Assert.Equal("P4", Assert.Single(await traders.GetTradersXlsx("C1", request)).ProfileCode);
        Assert.Equal(new DateTime(2024, 1, 1), request.StartDate);
        Assert.Equal(4, (await traders.GetTradersXlsx("C1", new ReportQueryXlsx())).Count);
        // The range 3–4 January keeps only P1, stamped on the 3rd.
        Assert.Equal("P1", Assert.Single(await traders.GetTradersXlsx("C1", new ReportQueryXlsx { StartDate = new(2024, 1, 3), EndDate = new(2024, 1, 4) })).ProfileCode);
        // An unknown company gives null.
        Assert.Null(await traders.GetTradersXlsx("C9", new ReportQueryXlsx()));
        // FindByCompanyCodeAsync is called with the tax id 111, which the seeded profile carries
        // as CompanyTaxId.
        Assert.Equal("P1", (await profiles.FindByCompanyCodeAsync("111")).ProfileCode);
        Assert.Equal("111", (await profiles.FindByProfileCodeAsync("P1")).CompanyTaxId);
        // The latest report for CV is the one with the later DateModified, status 2.
        Assert.Equal(2, (await db.Get<IRdDeliveryReportRepository>().GetLatestByConversationIdAsync("CV")).StatusId);
    }

    [Fact]
    public async Task LogsAndRequestsAreWritten()
    {
        using var db = new TestDb();
        var id = Guid.NewGuid();
        // Store writes the event without a separate save, as the EventLogs check below finds it.
        await db.Get<IEventStoreRepository>().Store(new StoredEvent { MessageType = "Created", AggregateId = id });
        var imports = db.Get<IFileImportHistoryRepository>();
        // The DateCreated given here is replaced on create; the year check below expects a current
        // date.
        Assert.True(await imports.CreateHistoryAsync(new FileImportHistory { DateCreated = new(2000, 1, 1) }));
        // A null history is refused with false.
        Assert.False(await imports.CreateHistoryAsync(null));
        var logs = db.Get<IRdResponseLogRepository>();
        logs.Add(new RdResponseLog { RawData = "{}" });
        var resends = db.Get<IResendRequestRepository>();
        resends.Add(new ResendRequest { DocumentNo = "D1" });
        // The response log was only added through its own repository. This one save through the
        // resend repository writes both rows, as the asserts show.
        resends.SaveChanges();
        db.Context.ChangeTracker.Clear();

        Assert.Equal(id, Assert.Single(db.Context.EventLogs, e => e.MessageType == "Created").AggregateId);
        Assert.True(Assert.Single(db.Context.Set<FileImportHistory>()).DateCreated.Year > 2020);
        Assert.Equal("{}", Assert.Single(logs.GetAll()).RawData);
        Assert.Equal("D1", Assert.Single(resends.GetAll()).DocumentNo);
    }

    [Fact]
    public async Task WebHooksAndHistories()
    {
        using var db = new TestDb();
        db.Seed(new TransactionCalculateHistories { CompanyCode = "C1", DateStart = new(2024, 1, 1, 8, 0, 0), DateEnd = new(2024, 1, 31, 23, 0, 0) },
            new TransactionCalculateHistories { CompanyCode = "C2", DateStart = new(2024, 1, 1), DateEnd = new(2024, 1, 30) });
        var hooks = db.Get<IWebHookActivityRepository>();
        // AddAsync returns the saved activity with its Id.
        var init = await hooks.AddAsync(new WebHookActivity { EtaxNo = "E1", EventType = "document.init", IsActive = true });
        await hooks.AddAsync(new WebHookActivity { EtaxNo = "E1", EventType = "document.sent", IsActive = true });
        // Of the two active E1 activities, only the init one is returned.
        Assert.Equal(init.Id, Assert.Single(await hooks.GetByEtaxNoAsync("E1")).Id);
        init.IsActive = false;
        await hooks.UpdateAsync(init);
        // Once the init activity is inactive nothing is returned, the sent activity included.
        Assert.Empty(await hooks.GetByEtaxNoAsync("E1"));

        // C1 matches although its times of day differ from the query's bounds; C2, which ends on
        // 30 January, does not.
        var rows = await db.Get<ITransactionCalculateHistoryRepository>().GetTransactionHistoriesAsync(new(2024, 1, 1, 12, 0, 0), new(2024, 1, 31));
        Assert.Equal("C1", Assert.Single(rows).CompanyCode);
    }
}
