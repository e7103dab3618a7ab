/*
 * Exercises the job and job-detail repositories against a seeded TestDb and pins down which rows
 * each query selects. Doc builds a detail with defaults (job E1, company C1, product P, template
 * 1, seller S, status 9999, type T01), so each case states only what differs. Seeded adds parent
 * jobs E1 and E2 ahead of the details, and db.Get supplies the repository under test. Results are
 * compared as sorted, comma-joined document numbers, or as unsorted joins where the order a query
 * returns is itself asserted.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Domain.ViewModels.OutBoundModel;
using valdaRia.Domain.Core.Dtos;
using valdaRia.Domain.Core.Models;
using Xunit;

namespace valdaRia.Core.Data.Tests;

public class JobTaskDetailSelectionTests
{
    /// <summary>
    /// The day argument sets both DateCreated and DateDocument in January 2024. The mail argument
    /// sets EmailStatusId and SmsstatusId together, so one value gives a document the same delivery
    /// status on both channels.
    /// </summary>
    private static JobTaskDetail Doc(string no, int status = 9999, string etax = "E1", string type = "T01", int? rd = null, string conv = null, int day = 1, int? mail = null) =>
        new() { EtaxNo = etax, DocumentNo = no, StatusId = status, DocumentType = type, CompanyCode = "C1", ProductCode = "P", TemplateNo = "1", RdstatusId = rd, ConversationId = conv,
            SellerTaxNo = "S", DateCreated = new(2024, 1, day), DateDocument = new(2024, 1, day), EmailAddress1 = "a@x.th", SmstelNo = "081", EmailStatusId = mail, SmsstatusId = mail };

    private static TestDb Seeded(params JobTaskDetail[] docs)
    {
        var db = new TestDb();
        // Only E1 carries a job order number, J1, which JobAndDetailLookups queries by.
        db.Seed(new JobTask { EtaxNo = "E1", JobOrderNo = "J1" }, new JobTask { EtaxNo = "E2" });
        db.Seed(docs);
        return db;
    }

    /// <summary>
    /// Sorting makes the comparison independent of the order the repository returns rows in.
    /// </summary>
    private static string Nos(IEnumerable<JobTaskDetail> docs) => string.Join(",", docs.Select(d => d.DocumentNo).Order());

    /// <summary>
    /// Seeded jobs are E1 (C1, 9999, day 2), E2 (C1, 9995, day 3, regenerated), E3 (C1, 1006, day
    /// 1), E4 (C2, 9999, day 2) and E5 (C1, 9999, day 5), and the window always ends on day 4.
    /// Given an EtaxNo, E4 comes back even though it belongs to C2 and the window from day 9 is
    /// empty. Without one and without regeneration, only E1 qualifies. With regeneration and status
    /// 0 from day 2, E1 and E2 both qualify. Status 1006 selects E3 alone.
    /// </summary>
    [Theory]
    [InlineData("E4", false, null, 9, "E4")]
    [InlineData(null, false, null, 1, "E1")]
    [InlineData(null, true, 0, 2, "E1,E2")]
    [InlineData(null, false, 1006, 1, "E3")]
    public async Task RegenerationSelection(string? etax, bool again, int? status, int from, string expected)
    {
        using var db = new TestDb();
        JobTask Job(string no, string company, int status, int day, DateTime? regenerated = null) => new() { EtaxNo = no, CompanyCode = company, StatusId = status, DateCreated = new(2024, 1, day), DateRegenerated = regenerated };
        db.Seed(Job("E2", "C1", 9995, 3, DateTime.Now), Job("E1", "C1", 9999, 2), Job("E3", "C1", 1006, 1), Job("E4", "C2", 9999, 2), Job("E5", "C1", 9999, 5));
        var request = new ReGenerateDocumentDto { EtaxNo = etax, CompanyCode = "C1", StartDate = new(2024, 1, from), EndDate = new(2024, 1, 4), IsReGenerateJobTaskDetail = again, StatusId = status };

        // The results are joined unsorted, so the E1,E2 case also asserts that E1 comes before E2,
        // although E2 was seeded first.
        Assert.Equal(expected, string.Join(",", (await db.Get<IJobTaskRepository>().GetJobTasksByCompanyCode(request)).Select(j => j.EtaxNo)));
    }

    [Fact]
    public async Task JobAndDetailLookups()
    {
        // Document D1 exists under E1 (day 1, conversation CV) and under E2 (day 2); D2 exists
        // only under E1. The one seeded item belongs to the E2 copy of D1.
        using var db = Seeded(Doc("D1", conv: "CV"), Doc("D1", etax: "E2", day: 2), Doc("D2"));
        db.Seed(new JobTaskDetailItem { ETaxNo = "E2", DocumentNo = "D1", CompanyCode = "C1" });
        var jobs = db.Get<IJobTaskRepository>();
        var repo = db.Get<IJobTaskDetailRepository>();
        // Without the third argument the rows come back untracked and the tracker stays empty;
        // passing true leaves the single D2 row tracked.
        Assert.Equal(3, (await repo.GetByDocumentNoListAsync(["D1", "D2"], "C1")).Count);
        Assert.Empty(db.Context.ChangeTracker.Entries());
        await repo.GetByDocumentNoListAsync(["D2"], "C1", true);
        Assert.Single(db.Context.ChangeTracker.Entries());

        Assert.Equal("E1", (await jobs.GetTaskByJobOrderNo("J1")).EtaxNo);
        Assert.Equal(2, (await jobs.GetJobTaskByEtaxNoAsync("E1")).JobTaskDetails.Count);
        Assert.Equal("E1", (await repo.GetByKey("CV")).EtaxNo);
        // D1 matches two rows; the one returned carries the item of the E2 copy.
        Assert.Single((await repo.GetByDocumentNoAsync("D1")).JobTaskDetailItems);
        // The company filter applies, because D2 exists only under C1.
        Assert.Null(await repo.GetByDocumentNoAsync("D2", "C2"));
        Assert.Equal(2, (await repo.GetByKey("E2", "D1")).DateCreated.Day);
        Assert.NotNull(await repo.GetByKey("E1", "D2", "C1"));
        // The five arguments line up with the seeded company, product, template, document number
        // and conversation id.
        Assert.Equal("E1", (await repo.GetByKey("C1", "P", "1", "D1", "CV")).EtaxNo);
        Assert.Equal(2, (await repo.GetByTaskNo("E1")).Count);
        Assert.Equal("D2", (await repo.GetByTaskEtaxNoAndDocumentNo("E1", "D2")).DocumentNo);
        Assert.Equal("D1", (await repo.GetJobTaskDetailByConversationIdAsync("CV")).DocumentNo);
    }

    [Fact]
    public async Task SendSelectionsTakeLiveUnsentDocuments()
    {
        // One document is created for each of statuses 1005, 1006, 9099, 9100 and 9999, plus N at
        // the default 9999 and Done, whose delivery status 2002 is already set. The next line
        // clears the address and phone of docs[5], which is N.
        var docs = new[] { 1005, 1006, 9099, 9100, 9999 }.Select(s => Doc("S" + s, s)).Append(Doc("N")).Append(Doc("Done", mail: 2002)).ToArray();
        (docs[5].EmailAddress1, docs[5].SmstelNo) = (null, null);
        using var db = Seeded(docs);
        var repo = db.Get<IJobTaskDetailRepository>();

        // S1005 and S9100 drop out by status, N for lack of contact details and Done because its
        // status is set. Email and SMS select the same three documents.
        Assert.Equal("S1006,S9099,S9999", Nos(await repo.GetForSendEmailByTaskNo("E1")));
        Assert.Equal("S1006,S9099,S9999", Nos(await repo.GetForSendSmsByTaskNo("E1")));
    }

    /// <summary>
    /// Of these RD statuses only 4002 counts as sent, both for the single document and for the
    /// company-wide RD check. Existence holds in every case.
    /// </summary>
    [Theory]
    [InlineData(null, false)]
    [InlineData(4001, false)]
    [InlineData(4002, true)]
    public async Task ExistenceSentAndRdChecks(int? rd, bool sent)
    {
        using var db = Seeded(Doc("D1", rd: rd));
        var repo = db.Get<IJobTaskDetailRepository>();

        Assert.True(await repo.IsDocumentExistByCodeAsync("D1", "C1", "P", "1"));
        Assert.Equal(sent, await repo.IsDocumentSentByCodeAsync("D1", "C1", "P", "1"));
        Assert.True(await repo.IsHaveDocumentByCompanyCode("C1"));
        Assert.Equal(sent, await repo.IsHaveDocumentToRdByCompanyCode("C1"));
    }

    [Fact]
    public async Task ReviseFailListsAndStatusUpdates()
    {
        // All three rows start at status 1006 with email and SMS status 2003. The E2 copy of D1
        // also has RD status 4002 and falls on day 9, outside the later date window.
        using var db = Seeded(Doc("D1", 1006, mail: 2003), Doc("D2", 1006, day: 2, mail: 2003), Doc("D1", 1006, "E2", rd: 4002, day: 9, mail: 2003));
        var repo = db.Get<IJobTaskDetailRepository>();

        await repo.UpdateStatusToReviseByDocumentNo("D1", "C1", "P", "1");
        // Of the two D1 rows, only one is marked Modified by the revise update.
        Assert.Single(db.Context.ChangeTracker.Entries(), e => e.State == Microsoft.EntityFrameworkCore.EntityState.Modified);
        Assert.True(await repo.UpdateEmailStatusReport("E1", "D2", DeliveryStatus.Sending));
        // False reports that job E1 has no document D9.
        Assert.False(await repo.UpdateEmailStatusReport("E1", "D9", DeliveryStatus.Sending));
        Assert.True(await repo.UpdateJobStatusByJobNo("E1", JobStatus.Completed));
        // Clearing the tracker makes the next query read stored values rather than tracked
        // instances.
        db.Context.ChangeTracker.Clear();
        // Each row reads as status:RD:email in insertion order. The E1 rows end at 9999: E1/D1
        // with RD status 4001, and E1/D2 with email status 2001 from Sending. The E2 row keeps its
        // original values.
        Assert.Equal(["9999:4001:2003", "9999::2001", "1006:4002:2003"], db.Context.JobTaskDetails.OrderBy(d => d.Id).Select(d => d.StatusId + ":" + d.RdstatusId + ":" + d.EmailStatusId));

        // Only E1/D1 keeps email status 2003 inside days 1 to 5. D2's email status moved to 2001,
        // and the E2 row is on day 9.
        Assert.Equal("D1", Assert.Single(await repo.GetJobEmailFailByCompanyCodeAndDate("C1", new(2024, 1, 1), new(2024, 1, 5))).DocumentNo);
        // SMS statuses were not changed, so both rows inside the window still read as failed.
        Assert.Equal(2, (await repo.GetJobSmsFailByCompanyCodeAndDate("C1", new(2024, 1, 1), new(2024, 1, 5))).Count);
    }

    /// <summary>
    /// Each string splits at index 2, so "D8T01" becomes Id D8 with TypeCode T01.
    /// </summary>
    private static DeliveryModel Delivery(params string[] docs) =>
        new() { eTaxNo = "N", Documents = docs.Select(d => new DeliveryDocument { Header = new() { ExchangedDocument = new() { Id = d[..2], TypeCode = d[2..] } } }).ToList() };

    [Fact]
    public async Task DuplicateChecks()
    {
        // D1 has live copies under E1 and E2, D2 has status 2000, D3 has status 1999 and D4 has
        // type T02.
        using var db = Seeded(Doc("D1"), Doc("D1", etax: "E2"), Doc("D2", 2000), Doc("D3", 1999), Doc("D4", type: "T02"));
        var repo = db.Get<IJobTaskDetailRepository>();
        JobTaskManualDetailDto Manual(string no, string type = "T01", string company = "C1") => new() { CompanyCode = company, DocumentNo = no, DocumentType = type };

        // The number repeated within the batch, D8, is the only one reported, even though D1T01
        // matches stored rows.
        Assert.Equal(["D8"], await repo.IsExistDocumentNoByTypeAsync("C1", Delivery("D8T01", "D8T01", "D1T01")));
        // With no repeats the stored matches come back: D1 once per stored copy, and D3. D2 at
        // status 2000 is not returned, and neither is D4, whose stored type differs.
        Assert.Equal(["D1", "D1", "D3"], (await repo.IsExistDocumentNoByTypeAsync("C1", Delivery("D1T01", "D2T01", "D3T01", "D4T01"))).Order());
        // Of the manual details only D1 is reported, once, as a Body duplicate. D4 as T01, D9 and
        // the C2 detail find no stored match.
        var found = Assert.Single(await repo.IsExistDocumentNoByTypeAsync(new JobTaskManualDto { CompanyCode = "C1", JobTaskDetails = [Manual("D1"), Manual("D1"), Manual("D4"), Manual("D9", "T02"), Manual("D4", "T02", "C2")] }));
        Assert.Equal((JobTaskManualDuplicateType.Body, "D1"), (found.DuplicateType, found.DocumentNo));
        Assert.EndsWith("body; Document no. D1 with T01 type already exists in database", found.ErrorMessage);
        // The detail's own company C2 is used rather than the request's C1, so D1 is not found.
        Assert.Empty(await repo.IsExistDocumentNoByTypeAsync(new JobTaskManualDto { CompanyCode = "C1", JobTaskDetails = [Manual("D1", company: "C2")] }));
    }

    [Fact]
    public async Task RegeneratedAndConversationSelections()
    {
        // Every document except D4 (status 9100) has status 9999. D3 has RD status 9401, D5 has an
        // empty conversation id, and D6 is marked regenerated on the next line.
        var docs = new[] { Doc("D1", rd: 4002, conv: "1", day: 2), Doc("D2", rd: 4002, conv: "2", day: 5), Doc("D3", rd: 9401, conv: "3"), Doc("D4", 9100, rd: 4002, conv: "4"), Doc("D5", rd: 4002, conv: ""), Doc("D6", rd: 4002, conv: "6") };
        docs[5].DateRegenerated = DateTime.Now;
        using var db = Seeded(docs);
        var repo = db.Get<IJobTaskDetailRepository>();

        // Passing true returns only the regenerated D6; passing false returns five of the six
        // documents.
        Assert.Equal("D6", Nos(await repo.GetJobTaskDetailsByEtaxNoAsync("E1", true)));
        Assert.Equal(5, (await repo.GetJobTaskDetailsByEtaxNoAsync("E1", false)).Count);
        // With no arguments D3, D4, D5 and D6 fall out, leaving D1 (day 2) and D2 (day 5).
        Assert.Equal("D1,D2", Nos(await repo.GetJobTaskDetailsAsync()));
        Assert.Equal("D2", Nos(await repo.GetJobTaskDetailsAsync(startDate: new(2024, 1, 3))));
        Assert.Equal("D1", Nos(await repo.GetJobTaskDetailsAsync(endDate: new(2024, 1, 3))));
        // Conversation id 2 returns D2 even though its day 5 is past the end date.
        Assert.Equal("D2", Nos(await repo.GetJobTaskDetailsAsync("2", endDate: new(2024, 1, 3))));
        Assert.Single(await repo.GetJobTaskDetailsAsync(take: 1));
    }

    /// <summary>
    /// D2 refers to D1, D4 has status 9100 and D12 belongs to seller X. So prefix "D" yields the
    /// latest D1 (from E2, day 2), D2 and D3. ReferByTIV leaves only the referenced D1, and
    /// excluding referred documents removes it.
    /// </summary>
    [Theory]
    [InlineData("D1", true, null, false, false, "D1:E2")]
    [InlineData("D", false, null, false, false, "D1:E2,D2:E1,D3:E1")]
    [InlineData("D", false, "T02", false, false, "D3:E1")]
    [InlineData("D", false, null, true, false, "D1:E2")]
    [InlineData("D", false, null, false, true, "D2:E1,D3:E1")]
    public async Task LatestDocumentsBySellerAndNumber(string no, bool exact, string? type, bool tiv, bool unreferred, string expected)
    {
        var docs = new[] { Doc("D1"), Doc("D1", etax: "E2", day: 2), Doc("D2", type: "T03"), Doc("D3", type: "T02"), Doc("D4", 9100), Doc("D12", etax: "E2") };
        (docs[2].RefDocumentNo, docs[5].SellerTaxNo) = ("D1", "X");
        using var db = Seeded(docs);
        var request = new DocumentSearchRequest { SellerTaxNo = "S", DocumentNo = no, SearchExact = exact, DocumentType = type, ReferByTIV = tiv, ExcludeReferredDocument = unreferred };

        var found = await db.Get<IJobTaskDetailV2Repository>().GetLatestJobTaskDetailsByDocumentNo("C1", request);
        Assert.Equal(expected, string.Join(",", found.Select(d => d.DocumentNo + ":" + d.EtaxNo).Order()));
    }

    [Fact]
    public async Task LatestDocumentsWithItems()
    {
        using var db = Seeded(Doc("D1"));
        // The items are seeded in reverse sequence, so the a,b assertion shows they come back
        // ordered by Sequence.
        db.Seed(new JobTaskDetailItem { ETaxNo = "E1", DocumentNo = "D1", CompanyCode = "C1", Sequence = 2, ItemName = "b" }, new JobTaskDetailItem { ETaxNo = "E1", DocumentNo = "D1", CompanyCode = "C1", Sequence = 1, ItemName = "a" });
        var repo = db.Get<IJobTaskDetailV2Repository>();

        var doc = Assert.Single(await repo.GetLatestJobTaskDetailsByDocumentNo("C1", new DocumentSearchRequest { SellerTaxNo = "S", DocumentNo = "D1", IncludeItems = true }));
        Assert.Equal(["a", "b"], doc.JobTaskDetailItems.Select(i => i.ItemName));
        // Without a document number the result is null rather than an empty list.
        Assert.Null(await repo.GetLatestJobTaskDetailsByDocumentNo("C1", new DocumentSearchRequest { SellerTaxNo = "S" }));
        // An empty document number is rejected with ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => db.Get<IJobTaskDetailItemRepository>().GetJobTaskDetailItemsAsync("E1", "", "C1"));
    }

    [Fact]
    public async Task RemoveExistedDocumentMergesAndDrops()
    {
        // D1 is stored with the default status; D2 is stored with status 9100.
        using var db = Seeded(Doc("D1"), Doc("D2", 9100));
        var models = new[] { "D1T01", "D2T01", "D3T01", "D3T01", "D1T02" }.Select(d => Delivery(d)).ToList();
        // Each model's first document gets one metadata entry, so a merge can be counted
        // afterwards.
        models.ForEach(m => m.Documents[0].ExcelMetadata.Add([]));

        var kept = (await db.Get<IJobTaskDetailV2Repository>().RemoveExistedDocument("C1", new DataImportModel { DeliveryModels = models })).DeliveryModels;
        // D1T01 is dropped because D1 is stored, while D2T01 survives despite its stored row. The
        // two D3T01 models merge into one, and D1T02 survives because its type differs.
        Assert.Equal("D2T01,D3T01,D1T02", string.Join(",", kept.Select(m => m.Documents[0].Header.ExchangedDocument).Select(d => d.Id + d.TypeCode)));
        // The merged D3T01 holds the metadata entries of both models.
        Assert.Equal(2, kept[1].Documents[0].ExcelMetadata.Count);
    }

    [Fact]
    public async Task HistoriesAndDetailRequests()
    {
        using var db = Seeded();
        var histories = db.Get<IJobTaskDetailHistoryRepository>();
        await histories.AddAsync(new JobTaskDetailHistory { EtaxNo = "E1", DocumentNo = "D1", CompanyCode = "C1" });
        await histories.AddRangeAsync([new() { EtaxNo = "E1", DocumentNo = "D1", CompanyCode = "C1" }, new() { EtaxNo = "E1", DocumentNo = "D2", CompanyCode = "C1" }]);
        // Two histories for E1/D1 coexist, so the repeated key columns are not rejected.
        Assert.Equal(2, (await histories.GetAsync("E1", "D1", "C1")).Count);

        var id = Guid.NewGuid();
        db.Seed(new JobTaskRequests { JobTaskRequestId = id, CompanyCode = "C1" });
        var requests = db.Get<IJobTaskDetailRequestsRepository>();
        Assert.NotNull(await requests.AddJobDetailRequest(new JobTaskDetailRequests { JobTaskRequestId = id, DocumentNo = "D1" }));
        // Clearing the tracker makes the query itself load the JobTaskRequests navigation, instead
        // of it being fixed up from the seeded instance.
        db.Context.ChangeTracker.Clear();
        Assert.Equal("C1", (await requests.GetJobDetailRequest(id)).JobTaskRequests.CompanyCode);
    }
}
