/*
 * Runs the grid and export queries of the email, SMS, transfer, report, document-job and customer
 * repositories against rows built by ProcRows. Each grid call takes a MuiDataGridQueryOption with
 * zero-based paging, sorting, column filters and a quick filter. It returns a page of Result plus
 * a RowCount of every match; exports take a ReportQueryXlsx instead. The tests pin how delivery
 * and RD status codes map to status groups, which chosen statuses expand to several codes, and how
 * open or empty date bounds are read. Rows of company C2 never appear for C1.
 */
using Newtonsoft.Json.Linq;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;
using Xunit;
using static valdaRia.Core.Data.Tests.ProcRows;

namespace valdaRia.Core.Data.Tests
{
    /// <summary>Rows for the stored-procedure tests: company C1 (client 7) with job E1, company C2 with job E2.</summary>
    internal static class ProcRows
    {
        /// <summary>
        /// D builds a 2024 date at the given day and hour, in March unless another month is passed.
        /// </summary>
        public static DateTime D(int day, int hour = 0, int month = 3) => new(2024, month, day, hour, 0, 0);

        /// <summary>
        /// Detail rows are seeded in a call of their own, before the other rows, whatever order the
        /// caller lists them in.
        /// </summary>
        public static TestDb Db(params object[] rows)
        {
            var db = new TestDb();
            db.Seed(new Company { CompanyCode = "C1", DateCreated = D(1, 0, 1), RefClientId = 7 }, new Company { CompanyCode = "C2", DateCreated = D(1, 0, 1) },
                new JobTask { EtaxNo = "E1", CompanyCode = "C1", StatusId = 9999, DateCreated = D(1) }, new JobTask { EtaxNo = "E2", CompanyCode = "C2", StatusId = 9999, DateCreated = D(1) });
            db.Seed(rows.OfType<JobTaskDetail>().ToArray());
            db.Seed(rows.Where(r => r is not JobTaskDetail).ToArray());
            return db;
        }

        /// <summary>
        /// Doc builds a C1 document for job E1, dated 1 March with status 9999; set runs last, so
        /// its changes override these defaults.
        /// </summary>
        public static JobTaskDetail Doc(string no, Action<JobTaskDetail> set = null)
        {
            var doc = new JobTaskDetail { EtaxNo = "E1", DocumentNo = no, CompanyCode = "C1", ProductCode = "P1", TemplateNo = "01", DocumentType = "T01",
                StatusId = 9999, SellerTaxNo = "S1", CreatedBy = "u1", DateCreated = D(1), DateDocument = D(1) };
            set?.Invoke(doc);
            return doc;
        }

        /// <summary>
        /// Other moves a document to job E2 of company C2, so tests can check that it never shows
        /// up for C1.
        /// </summary>
        public static JobTaskDetail Other(string no) => Doc(no, d => { d.EtaxNo = "E2"; d.CompanyCode = "C2"; });

        public static EmailDeliveryReport Email(string doc, int status, int day, int hour = 10, string etax = "E1") =>
            new() { EtaxNo = etax, DocumentNo = doc, EmailAddress = doc + "@mail.th", StatusId = status, DateSent = D(day, hour) };

        /// <summary>
        /// The job follows the company, and the phone number is 08 followed by the document number,
        /// so Sms("D2", ...) gives 08D2.
        /// </summary>
        public static SmsdeliveryReport Sms(string doc, int status, int day, string company = "C1") =>
            new() { EtaxNo = company == "C1" ? "E1" : "E2", DocumentNo = doc, CompanyCode = company, ProductCode = "P1", SmstelNo = "08" + doc, StatusId = status, DateSent = D(day, 10) };

        /// <summary>
        /// A null sort or quick filter gives an empty list rather than an entry holding null.
        /// </summary>
        public static MuiDataGridQueryOption Grid(int page = 0, int size = 10, string sort = null, string order = null, string quick = null, params MuiDataGridFilterItem[] items) =>
            new() { Page = page, PageSize = size, SortModel = sort == null ? [] : [new() { Field = sort, Sort = order }],
                FilterModel = new() { Items = [.. items], QuickFilterValues = quick == null ? [] : [quick] } };

        // "field=a,b": an isAnyOf item; "field=from|to": the two date items; "quick=word": a quick filter.
        public static MuiDataGridQueryOption Filtered(string filter)
        {
            // "dateStart=2024-03-02|" splits into a range whose end is empty, giving two date
            // items, one with an empty value.
            var (field, value) = (filter.Split('=')[0], filter.Split('=')[1]);
            if (field == "quick") return Grid(quick: value);
            var range = value.Split('|');
            return range.Length == 2
                ? Grid(items: [new() { Field = field, Operator = "onOrAfter", Value = range[0] }, new() { Field = field, Operator = "onOrBefore", Value = range[1] }])
                : Grid(items: new MuiDataGridFilterItem { Field = field, Operator = "isAnyOf", Value = new JArray(value.Split(',')) });
        }

        // D1 success, D2 error, D3 queuing, D4 cancelled (its document is); X1 belongs to C2.
        public static object[] Mails() =>
        [
            Doc("D1"), Doc("D2", d => { d.ProductCode = "P2"; d.DocumentType = "T02"; }), Doc("D3", d => d.DocumentType = "T02"), Doc("D4", d => d.StatusId = 9100), Other("X1"),
            Email("D1", 2002, 1), Email("D2", 2003, 2), Email("D3", 2001, 3, 15), Email("D4", 2002, 4), Email("X1", 2002, 2, 10, "E2")
        ];

        // R1 success, R2 rejected, R3 scheduled, R4 pending, R5 cancelled (its document is); R6 has no RD status.
        public static object[] RdDocs() =>
        [
            Doc("R1", d => d.RdstatusId = 4003), Doc("R2", d => { d.RdstatusId = 4004; d.DateDocument = D(2); }), Doc("R3", d => { d.RdstatusId = 4001; d.DateDocument = D(3); }),
            Doc("R4", d => d.RdstatusId = 4000), Doc("R5", d => { d.RdstatusId = 9999; d.StatusId = 9100; }), Doc("R6")
        ];

        /// <summary>
        /// Nos joins the numbers with commas; an empty result gives "".
        /// </summary>
        public static string Nos<T>(IEnumerable<T> rows, Func<T, string> no) => string.Join(",", rows.Select(no));
    }

    public class StoredProcedureGridTests
    {
        [Fact]
        public async Task EmailGridReturnsTheCompanysDeliveriesNewestFirstWithTheTotal()
        {
            using var db = Db(Mails());
            var page = await db.Get<IEmailDeliveryReportV2Repository>().GetEmailReportSummary("C1", Grid(size: 3));

            // Newest DateSent comes first: D4 on the 4th, then D3 and D2. D1 falls off the page of
            // three, while RowCount still counts all four C1 deliveries; X1 belongs to C2.
            Assert.Equal("D4,D3,D2", Nos(page.Result, r => r.DocumentNo));
            Assert.Equal(4, page.RowCount);
            var d2 = page.Result.Last();
            // Error status 2003 gives group 2, and DateStart is the send time.
            Assert.Equal(("C1", "P2", "T02", "D2@mail.th", 2003, 2, D(2, 10)), (d2.CompanyCode, d2.ProductCode, d2.DocumentType, d2.EmailAddress, d2.StatusId, d2.StatusGroup, d2.DateStart));
        }

        /// <summary>
        /// Page 1 of size 3 skips three rows and leaves D1, and a page far past the end is empty.
        /// Size 0 returns every row. Sorting by statusGroup descending gives cancelled D4 (3),
        /// error D2 (2), success D1 (1), queuing D3 (0), and an unknown sort field falls back to
        /// newest first. RowCount stays 4 in every case.
        /// </summary>
        [Theory]
        [InlineData(1, 3, null, null, "D1")]
        [InlineData(1, int.MaxValue, null, null, "")]
        [InlineData(0, 0, null, null, "D4,D3,D2,D1")]
        [InlineData(0, 10, "documentNo", "desc", "D4,D3,D2,D1")]
        [InlineData(0, 10, "statusGroup", "desc", "D4,D2,D1,D3")]
        [InlineData(0, 10, "dateStart", "asc", "D1,D2,D3,D4")]
        [InlineData(0, 10, "unknown", "asc", "D4,D3,D2,D1")]
        public async Task GridPagesAndSortsAndCountsEveryMatch(int page, int size, string sort, string order, string expected)
        {
            using var db = Db(Mails());
            var result = await db.Get<IEmailDeliveryReportV2Repository>().GetEmailReportSummary("C1", Grid(page, size, sort, order));

            Assert.Equal(expected, Nos(result.Result, r => r.DocumentNo));
            Assert.Equal(4, result.RowCount);
        }

        /// <summary>
        /// The isAnyOf list may name values that have no rows (T09), and the quick filter matches
        /// the email address regardless of case. The range 2–3 March includes D3, sent at 15:00 on
        /// the 3rd, so the end bound covers the whole day. A range with an empty end applies no
        /// date filter at all, so D1 from 1 March is kept.
        /// </summary>
        [Theory]
        [InlineData("productCode=P2", "D2")]
        [InlineData("documentType=T02,T09", "D3,D2")]
        [InlineData("statusGroup=0,1", "D3,D1")]
        [InlineData("quick=d2@MAIL", "D2")]
        [InlineData("dateStart=2024-03-02|2024-03-03", "D3,D2")]
        [InlineData("dateStart=2024-03-02|", "D4,D3,D2,D1")]
        public async Task EmailGridFiltersMatchAnyListedValue(string filter, string expected)
        {
            using var db = Db(Mails());
            var result = await db.Get<IEmailDeliveryReportV2Repository>().GetEmailReportSummary("C1", Filtered(filter));

            Assert.Equal(expected, Nos(result.Result, r => r.DocumentNo));
            // RowCount counts the filtered rows, not all of the company's rows.
            Assert.Equal(result.Result.Count(), result.RowCount);
        }

        /// <summary>
        /// Email status 2002 gives group 1, 2001 gives 0, 2003 gives 2 and 9999 gives 3. When the
        /// document is 9100, the row is group 3 whatever the email status.
        /// </summary>
        [Theory]
        [InlineData(2002, 9999, 1)]
        [InlineData(2001, 9999, 0)]
        [InlineData(2003, 9999, 2)]
        [InlineData(9999, 9999, 3)]
        [InlineData(2002, 9100, 3)]
        public async Task EmailStatusGroups(int emailStatus, int documentStatus, int group)
        {
            using var db = Db(Doc("D1", d => d.StatusId = documentStatus), Email("D1", emailStatus, 1));
            var row = Assert.Single((await db.Get<IEmailDeliveryReportV2Repository>().GetEmailReportSummary("C1", Grid())).Result);

            Assert.Equal(group, row.StatusGroup);
        }

        [Fact]
        public async Task EmailExportReturnsEveryMatchSinceTheCompanyWasCreated()
        {
            using var db = Db(Mails());
            var repo = db.Get<IEmailDeliveryReportV2Repository>();

            // Groups 1 and 3 keep D1 (success) and D4 (cancelled). D4 was sent at 10:00 on 4
            // March, so EndDate D(4), which is midnight, still covers that day.
            var rows = await repo.GetEmailReportSummaryXlsx("C1", new ReportQueryXlsx { StatusGroup = ["1", "3"], EndDate = D(4) }, default);

            Assert.Equal("D4,D1", Nos(rows, r => r.DocumentNo));
            // The export leaves the connection closed.
            Assert.Equal(System.Data.ConnectionState.Closed, db.Connection.State);
            // An unknown company gives null.
            Assert.Null(await repo.GetEmailReportSummaryXlsx("NONE", new ReportQueryXlsx(), default));
        }

        [Fact]
        public async Task SmsGridReturnsTheCompanysDeliveriesWithTheirGroups()
        {
            using var db = Db(Doc("D1"), Doc("D2", d => d.DocumentType = "T02"), Sms("D1", 2002, 1), Sms("D2", 2003, 2), Sms("X1", 2002, 2, "C2"));
            // On a page of one, D2 is newest and its error status 2003 gives group 2; RowCount is
            // 2 because X1 belongs to C2.
            var page = await db.Get<ISmsDeliveryReportV2Repository>().GetSmsReportSummary("C1", Grid(size: 1));

            var d2 = Assert.Single(page.Result);
            Assert.Equal(("D2", "T02", "08D2", 2), (d2.DocumentNo, d2.DocumentType, d2.SmstelNo, d2.StatusGroup));
            Assert.Equal(2, page.RowCount);
        }

        [Fact]
        public async Task SmsExportFiltersByTypeAndKeyword()
        {
            using var db = Db(Doc("D1"), Doc("D2", d => d.DocumentType = "T02"), Doc("D3", d => d.DocumentType = "T02"), Sms("D1", 2002, 1), Sms("D2", 2003, 2), Sms("D3", 2003, 3));
            // Both T02 documents pass the type filter, and the keyword, matched on the phone
            // number 08D3, keeps only D3.
            var rows = await db.Get<ISmsDeliveryReportV2Repository>().GetSmsReportSummaryXlsx("C1", new ReportQueryXlsx { DocumentCode = ["T02"], Keyword = "08D3" });

            Assert.Equal("D3", Nos(rows, r => r.DocumentNo));
        }

        [Fact]
        public async Task TransferGridListsTheDocumentsWithAnRdStatus()
        {
            using var db = Db(RdDocs());
            // R6 has no RD status and is not listed. In document order the groups are R1 (4003) 1,
            // R2 (4004) 2, R3 (4001) 5, R4 (4000) 4, and R5, whose document is cancelled, 3.
            var page = await db.Get<ITransferV2Repository>().GetTransferReportsV2("C1", Grid(sort: "documentNo", order: "asc"));

            Assert.Equal("R1,R2,R3,R4,R5", Nos(page.Result, r => r.DocumentNo));
            Assert.Equal("1,2,5,4,3", Nos(page.Result, r => r.StatusGroup.ToString()));
            // IssueDate is the document's DateDocument.
            Assert.Equal((4001, D(3)), (page.Result.ElementAt(2).RdStatus, page.Result.ElementAt(2).IssueDate));
        }

        /// <summary>
        /// Choosing 4002 finds R3, stored as 4001, and choosing 0 finds R4, stored as 4000.
        /// Choosing 4003 also finds R5, stored as 9999 on a cancelled document, and an unmapped
        /// status matches nothing.
        /// </summary>
        [Theory]
        [InlineData("rdStatus=4002", "R3")]
        [InlineData("rdStatus=0", "R4")]
        [InlineData("rdStatus=4003", "R1,R5")]
        [InlineData("rdStatus=4004,4000", "R2,R4")]
        [InlineData("rdStatus=7777", "")]
        [InlineData("issueDate=2024-03-02|2024-03-03", "R2,R3")]
        public async Task TransferGridExpandsTheChosenStatusesToTheirCodes(string filter, string expected)
        {
            using var db = Db(RdDocs());
            var query = Filtered(filter);
            // Sorting by document number makes the expected order independent of dates.
            query.SortModel = [new() { Field = "documentNo", Sort = "asc" }];

            Assert.Equal(expected, Nos((await db.Get<ITransferV2Repository>().GetTransferReportsV2("C1", query)).Result, r => r.DocumentNo));
        }

        /// <summary>
        /// RD status 4003 gives group 1, 4004 gives 2, 4002 gives 5 and 4000 gives 4; a 9100
        /// document turns a 4003 row into group 3.
        /// </summary>
        [Theory]
        [InlineData(4003, 9999, 1)]
        [InlineData(4004, 9999, 2)]
        [InlineData(4002, 9999, 5)]
        [InlineData(4000, 9999, 4)]
        [InlineData(4003, 9100, 3)]
        public async Task RdStatusGroups(int rdStatus, int documentStatus, int group)
        {
            using var db = Db(Doc("R1", d => { d.RdstatusId = rdStatus; d.StatusId = documentStatus; }));
            var row = Assert.Single((await db.Get<ITransferV2Repository>().GetTransferReportsV2("C1", Grid())).Result);

            Assert.Equal(group, row.StatusGroup);
        }

        [Fact]
        public async Task TransferExportExpandsTheStatusCodes()
        {
            using var db = Db(RdDocs());
            // Status 9999 picks up R1 (4003) and R5, while 4002 picks up R3 (4001); R3, dated 3
            // March, comes first.
            var rows = await db.Get<ITransferV2Repository>().GetTransferReportSummaryXlsx("C1", new ReportQueryXlsx { RdStatus = ["9999", "4002"] });

            Assert.Equal("R3,R1,R5", Nos(rows, r => r.DocumentNo));
        }

        [Fact]
        public async Task ReportGridCountsTheDocumentsOfEachProductTypeAndDate()
        {
            using var db = Db(Doc("D1"), Doc("D2"), Doc("D3", d => d.DocumentType = "T02"), Doc("D4", d => { d.ProductCode = "P2"; d.DateDocument = D(2); }), Other("X1"));
            // Only T01 documents are counted, grouped by product, type and document date: D1 and
            // D2 make P1 2, and D4 makes P2 1. D3 (T02) and X1 (C2) are left out, the newer date
            // comes first, and RowCount counts groups, not documents.
            var page = await db.Get<IReportV2Repository>().GetReportDateDocuments("C1", Grid(items: Filtered("documentType=T01").FilterModel.Items[0]));

            Assert.Equal("P2 T01 2024-03-02 1|P1 T01 2024-03-01 2", string.Join("|", page.Result.Select(r => $"{r.ProductCode} {r.DocumentType} {r.DateDocument:yyyy-MM-dd} {r.TotalDocument}")));
            Assert.Equal(2, page.RowCount);
        }

        [Fact]
        public async Task ReportGridCountsTheCompletedDocumentsAsTheDateDocumentsViewDoes()
        {
            using var db = Db(Doc("D1"), Doc("D2"), Doc("D3", d => d.StatusId = 9100));
            var reports = db.Get<IReportV2Repository>();
            // After the per-job refresh, the grid and the daily view for P1, template 01 on 1
            // March, both count 2, leaving out D3 with status 9100.
            await db.Get<IStoreProcedureRepository>().UpdateReportDateDocumentByETaxNo("C1", "E1");

            var page = await reports.GetReportDateDocuments("C1", Grid());
            var view = await reports.GetProductDailyReportDateDocuments("C1", "P1", "01", D(1));

            Assert.Equal((2, 2), (Assert.Single(page.Result).TotalDocument, view.TotalDocument));
        }

        /// <summary>
        /// D2, created at 18:00 on 2 March, still matches a range ending that day. D3 has no
        /// document date, so it falls outside any dateDocument range, and rows matching two listed
        /// statuses come back newest first.
        /// </summary>
        [Theory]
        [InlineData("createdBy=u2", "D2")]
        [InlineData("sellerTaxNo=S2,S3", "D3")]
        [InlineData("statusId=2000,9100", "D3,D2")]
        [InlineData("dateCreated=2024-03-02|2024-03-02", "D2")]
        [InlineData("dateDocument=2024-03-01|2024-03-01", "D1")]
        [InlineData("quick=D3", "D3")]
        public async Task DocumentJobsGridFilters(string filter, string expected)
        {
            using var db = Db(Doc("D1"), Doc("D2", d => { d.CreatedBy = "u2"; d.StatusId = 2000; d.DateCreated = D(2, 18); d.DateDocument = D(5); }),
                Doc("D3", d => { d.SellerTaxNo = "S3"; d.StatusId = 9100; d.DateCreated = D(3); d.DateDocument = null; }), Other("X1"));
            var result = await db.Get<IJobTaskDetailRepository>().GetJobTaskDetailSummaryAsync("C1", Filtered(filter));

            Assert.Equal(expected, Nos(result.Result, r => r.DocumentNo));
            Assert.Equal(result.Result.Count(), result.RowCount);
        }

        [Fact]
        public async Task DocumentJobsGridReturnsTheCompanysDocumentsNewestFirst()
        {
            using var db = Db(Doc("D1"), Doc("D2", d => d.DateCreated = D(2)), Other("X1"));
            // Page 1 of size 1 is the second row, newest first, which is D1; RowCount is 2 because
            // X1 is left out.
            var page = await db.Get<IJobTaskDetailRepository>().GetJobTaskDetailSummaryAsync("C1", Grid(size: 1, page: 1));

            var d1 = Assert.Single(page.Result);
            Assert.Equal(("D1", "S1", "u1", 9999, D(1), 2), (d1.DocumentNo, d1.SellerTaxNo, d1.CreatedBy, d1.StatusId, d1.DateCreated, page.RowCount));
        }

        [Fact]
        public async Task CustomerGridFiltersBySchemeAndKeyword()
        {
            using var db = Db(new Customer { CompanyCode = "C1", TaxId = "111", TaxIdSchemeId = "TXID", CustomerName = "Alpha" },
                new Customer { CompanyCode = "C1", TaxId = "222", TaxIdSchemeId = "NIDN", CustomerName = "Beta" },
                new Customer { CompanyCode = "C1", TaxId = "333", TaxIdSchemeId = "NIDN", CustomerName = "Gamma" },
                new Customer { CompanyCode = "C2", TaxId = "444", TaxIdSchemeId = "NIDN", CustomerName = "Delta" });
            var repo = db.Get<ICustomerRepository>();

            var all = await repo.GetCustomerSummary("C1", Grid(sort: "taxId", order: "desc"));
            // The quick filter amm matches only Gamma among the NIDN customers.
            var some = await repo.GetCustomerSummary("C1", Grid(quick: "amm", items: Filtered("taxIdSchemeId=NIDN").FilterModel.Items[0]));

            Assert.Equal(("333,222,111", 3), (Nos(all.Result, c => c.TaxId), all.RowCount));
            Assert.Equal("Gamma", Assert.Single(some.Result).CustomerName);
            // An isAnyOf item with no value and an is item both leave all three customers counted,
            // so neither narrows the grid.
            Assert.Equal((3, 3), (
                (await repo.GetCustomerSummary("C1", Grid(items: new MuiDataGridFilterItem { Field = "taxIdSchemeId", Operator = "isAnyOf" }))).RowCount,
                (await repo.GetCustomerSummary("C1", Grid(items: new MuiDataGridFilterItem { Field = "taxIdSchemeId", Operator = "is", Value = "NIDN" }))).RowCount));
        }

        [Fact]
        public async Task GridsReadADateFilterWithNoValueYetAsNoBound()
        {
            using var db = Db([.. Mails(), Sms("D1", 2002, 1), Doc("R1", d => d.RdstatusId = 4003)]);
            var query = Grid(items: [.. new[] { "dateStart", "issueDate", "dateCreated", "dateDocument" }.Select(f => new MuiDataGridFilterItem { Field = f, Operator = "onOrAfter" })]);

            // Each date field gets an onOrAfter item with no value, and each count is that grid's
            // full total for C1. That is four emails, one SMS, one RD document (R1) and five
            // documents.
            Assert.Equal((4, 1, 1, 5), (
                (await db.Get<IEmailDeliveryReportV2Repository>().GetEmailReportSummary("C1", query)).RowCount,
                (await db.Get<ISmsDeliveryReportV2Repository>().GetSmsReportSummary("C1", query)).RowCount,
                (await db.Get<ITransferV2Repository>().GetTransferReportsV2("C1", query)).RowCount,
                (await db.Get<IJobTaskDetailRepository>().GetJobTaskDetailSummaryAsync("C1", query)).RowCount));
        }
    }
}
