/*
 * Checks the repository queries that read dbo.sql's views and functions against one small, fixed
 * set of data, asserting the exact rows, counts and sums that data implies. Every test opens its
 * own TestDb, mostly through World, inside a using block, so no rows carry from one test to the
 * next. The Company, Job, Doc and Email helpers fill in the columns the queries read and leave the
 * rest unset. Grid builds the older paged request and Mui the newer one, so each repository pair
 * can be driven with an empty query or with a keyword, filter or sort.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Interfaces.V2;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;
using Xunit;

namespace valdaRia.Core.Data.Tests
{
    /// <summary>The jobs that read dbo.sql's views and functions, and the rules those objects rest on.</summary>
    public class ViewAndFunctionTests
    {
        /// <summary>
        /// The 9:00 time of day matters: tests set their date limits just before, at or after it to
        /// include or drop the rows created at this instant.
        /// </summary>
        private static readonly DateTime Mar1 = new(2024, 3, 1, 9, 0, 0);

        /// <summary>
        /// Company C1 (products P1: XML only, P2: XML and PDF) with job E1 (JO1, 1 March: D1 completed, D2 cancelled) and
        /// E2 (JO2, 2 March: D3 completed, sent to RD), company C2 with job E3 (D4 completed); e-mails, SMS and RD reports.
        /// </summary>
        private static TestDb World()
        {
            // Rows go in over three saves, so companies, products and jobs exist before the
            // documents that carry their codes, and documents before their e-mail and SMS rows.
            var db = new TestDb();
            db.Seed(Company("C1", 30), Company("C2", null),
                new Product { CompanyCode = "C1", ProductCode = "P1", TemplateNo = "T1", WorkingFlag = 1, EmailTemplateId = 7 },
                new Product { CompanyCode = "C1", ProductCode = "P2", TemplateNo = "T1", WorkingFlag = 3 },
                Job("E1", "C1", "JO1", Mar1), Job("E2", "C1", "JO2", Mar1.AddDays(1)), Job("E3", "C2", "JO3", Mar1));
            db.Seed(Doc("E1", "D1", "C1", 9999, 100m, "P1", 4002, "CV1", "Buyer One"), Doc("E1", "D2", "C1", 9100, 50m, "P1"),
                Doc("E2", "D3", "C1", 9999, 200m, "P2", 4001), Doc("E3", "D4", "C2", 9999, 300m, "P9"),
                new RdDeliveryReport { ConversationId = "CV1", DateCreated = Mar1.AddDays(2), DateModified = Mar1.AddDays(3) },
                new JobTaskDetailHistory { EtaxNo = "E1", DocumentNo = "D1", CompanyCode = "C1" },
                new JobTaskDetailHistory { EtaxNo = "E1", DocumentNo = "D1", CompanyCode = "C1" });
            db.Seed(Email("E1", "D1", "a@x.com", 2002), Email("E1", "D2", "b@x.com", 2001), Email("E2", "D3", "c@x.com", 2003),
                Email("E3", "D4", "d@x.com", 9999),
                new SmsdeliveryReport { EtaxNo = "E1", DocumentNo = "D1", CompanyCode = "C1", ProductCode = "P1", SmstelNo = "0811", StatusId = 2002, DateSent = Mar1 },
                new SmsdeliveryReport { EtaxNo = "E2", DocumentNo = "D3", CompanyCode = "C1", ProductCode = "P2", SmstelNo = "0822", StatusId = 2001, DateSent = Mar1.AddDays(1) });
            return db;
        }

        /// <summary>
        /// A null days value is kept for C2 so the day-limit test can show what a company without
        /// its own setting gets. Each call draws a fresh Guid.
        /// </summary>
        private static Company Company(string code, int? days) =>
            new() { CompanyCode = code, CompanyName = "Name " + code, TaxId = "TAX" + code, IsActive = true, DateCreated = new DateTime(2024, 1, 1), DayOfRecordDisplay = days, GuId = Guid.NewGuid() };

        /// <summary>
        /// Every job gets status 9999 whatever its documents hold, so the tests count completed
        /// documents from the documents themselves.
        /// </summary>
        private static JobTask Job(string etax, string company, string order, DateTime created) =>
            new() { EtaxNo = etax, CompanyCode = company, JobOrderNo = order, StatusId = 9999, DateCreated = created };

        /// <summary>
        /// VAT is always 7% of the total, so 100 gives 7 and 200 gives 14. Each document is dated
        /// 29 February 2024, the day before creation, and gets e-mail status 2002.
        /// </summary>
        private static JobTaskDetail Doc(string etax, string no, string company, int status, decimal total, string product, int? rd = null, string conversation = null, string buyer = null) =>
            new()
            {
                EtaxNo = etax, DocumentNo = no, CompanyCode = company, StatusId = status, TotalAmount = total, VatAmount = total * 0.07m,
                ProductCode = product, TemplateNo = "T1", DocumentType = "T01", RdstatusId = rd, ConversationId = conversation, BuyerName = buyer,
                DateDocument = Mar1.Date.AddDays(-1), DateCreated = Mar1, EmailStatusId = 2002
            };

        /// <summary>
        /// Every e-mail is sent at 10:00 on 1 March, an hour after Mar1, which the e-mail tests use
        /// as their cut-off point.
        /// </summary>
        private static EmailDeliveryReport Email(string etax, string no, string address, int status) =>
            new() { EtaxNo = etax, DocumentNo = no, EmailAddress = address, StatusId = status, DateSent = Mar1.AddHours(1) };

        /// <summary>
        /// A null search leaves Search null rather than sending an empty list. The fields name the
        /// columns the keyword is asked to search.
        /// </summary>
        private static SyncfusionDataAdapterRequest Grid(string search = null, params string[] fields) => new()
        {
            Take = 10, RequiresCounts = true,
            Search = search == null ? null : [new SyncfusionDataAdapterSearch { Key = search, Fields = fields.ToList() }]
        };

        /// <summary>
        /// With no items the filter model is still built, holding an empty item list.
        /// </summary>
        private static MuiDataGridQueryOption Mui(params MuiDataGridFilterItem[] items) => new() { PageSize = 10, FilterModel = new() { Items = items.ToList() } };

        [Fact]
        public async Task CompanySummariesCountProductsAndCompletedDocumentsAndSearchTheKeyword()
        {
            using var db = World();

            // C1 has two products and two completed documents, D1 and D3, since cancelled D2
            // (9100) is not counted. The keyword "taxc2" is expected to find C2 through its tax id
            // "TAXC2", even though only CompanyName is named.
            var all = await db.Get<ICompanyRepository>().GetCompaiesSummary(Grid());
            var found = await db.Get<ICompanyRepository>().GetCompaiesSummary(Grid("taxc2", "CompanyName"));

            Assert.Equal(2, all.Count);
            var c1 = all.Result.First();
            Assert.Equal(("C1", 2, 2), (c1.CompanyCode, c1.TotalProduct, c1.TotalDocument));
            Assert.Equal("C2", Assert.Single(found.Result).CompanyCode);
        }

        [Theory]
        [InlineData("C1", 30)]
        [InlineData("C2", 45)]
        public async Task DayRecordDisplayLimitIsTodayLessTheCompanysDays(string company, int days)
        {
            using var db = World();

            // C1 sets 30 days. C2 sets none and is expected to get 45.
            Assert.Equal(DateTime.Today.AddDays(-days), await db.Get<ICompanyRepository>().GetDayRecordDisplayLimitAsync(company));
        }

        [Fact]
        public async Task CompanySummariesV2AndTheirExport()
        {
            using var db = World();
            var repository = db.Get<ICompanyV2Repository>();

            // "name c2" matches C2's name "Name C2" in any letter case.
            var page = await repository.GetCompaniesSummary(Mui(), "name c2");
            // The export is asked for with C1's code yet is expected to hold both companies. An
            // unknown code gives null, not an empty list.
            var export = await repository.GetCompaniesXlsx("C1", new ReportQueryXlsx());

            Assert.Equal(("C2", 1), (Assert.Single(page.Result).CompanyCode, page.RowCount));
            Assert.Equal(["C1", "C2"], export.Select(c => c.CompanyCode).Order());
            Assert.Null(await repository.GetCompaniesXlsx("NONE", new ReportQueryXlsx()));
        }

        [Fact]
        public async Task EmailReportSummaryGroupsTheCompanysEmailsSentFromTheLimit()
        {
            using var db = World();

            var grid = Grid();
            grid.IncludePropertySummary = "StatusGroup";
            // Expected groups: status 2002 gives group 1, 2001 gives 3 and 2003 gives 2. Asking
            // for a property summary of StatusGroup returns one key per group. D4 belongs to C2
            // and is left out.
            var page = await db.Get<IEmailDeliveryReportRepository>().GetEmailReportSummary("C1", grid, Mar1);
            // All e-mails were sent at 10:00, so a limit of 11:00 leaves nothing.
            var late = await db.Get<IEmailDeliveryReportRepository>().GetEmailReportSummary("C1", Grid(), Mar1.AddHours(2));

            Assert.Equal([("D1", 1, "P1"), ("D2", 3, "P1"), ("D3", 2, "P2")], page.Result.Select(r => (r.DocumentNo, r.StatusGroup, r.ProductCode)));
            Assert.Equal(["1", "2", "3"], page.PropertySummaries.Select(p => p.Key).Order());
            Assert.Empty(late.Result);
        }

        [Fact]
        public async Task EmailSummaryCountsByStatusAndDetailLeavesOutSentAndOther()
        {
            using var db = World();
            var repository = db.Get<IEmailDeliveryReportSummaryRepository>();

            // Each of C1's three e-mail statuses is counted once. The detail is expected to drop
            // D1, whose status is 2002.
            var summary = await repository.GetEmailReportSummary("C1", Mar1, default);
            var detail = await repository.GetEmailReportDetail("C1", Mar1, default);

            Assert.Equal([(2001, 1), (2002, 1), (2003, 1)], summary.Select(s => (s.StatusId, s.Qty)).Order());
            Assert.Equal(["D2", "D3"], detail.Select(d => d.DocumentNo).Order());
            var d2 = detail.First(d => d.DocumentNo == "D2");
            // The template id 7 is taken from D2's product P1, and the job order and company name
            // from its job and company.
            Assert.Equal(("JO1", 7, "Name C1"), (d2.JobOrderNo, d2.EmailTemplateId, d2.CompanyName));
        }

        [Fact]
        public async Task SmsReportSummarySearchesTheKeyword()
        {
            using var db = World();

            // The keyword "0822" is expected to match D3 through its SMS number, although only
            // DocumentNo is named. Its status 2001 gives group 0.
            var page = await db.Get<ISmsDeliveryReportRepository>().GetSmsReportSummary("C1", Grid("0822", "DocumentNo"), Mar1);

            var row = Assert.Single(page.Result);
            Assert.Equal(("D3", 0, "T01", 1), (row.DocumentNo, row.StatusGroup, row.DocumentType, page.Count));
        }

        [Fact]
        public async Task JobTasksAreSummarisedWithTheirDocuments()
        {
            using var db = World();
            var repository = db.Get<IJobTaskRepository>();

            // A limit of 10:00 on 1 March drops E1, created at 9:00, and keeps E2 from 2 March,
            // with its one completed document.
            var page = await repository.GetTasks("C1", Grid(), Mar1.AddHours(1));
            // Cancelling is expected to give status 9100 on E3. An unknown job number gives null.
            var updated = await repository.UpdateJobStatusByJobNo("E3", JobStatus.Cancelled);

            Assert.Equal(("E2", 1, 1), (Assert.Single(page.Result).ETaxNo, page.Result.First().TotalDocument, page.Result.First().CompletedDocument));
            var task = await repository.GetTaskById("E1", "C1", Mar1);
            Assert.Equal(("JO1", 2, 1), (task.JobOrderNo, task.TotalDocument, task.CompletedDocument));
            // E3 belongs to C2, so asking for it under C1 gives null.
            Assert.Null(await repository.GetTaskById("E3", "C1"));
            Assert.Equal(("C2", 9100), (updated.CompanyCode, updated.StatusId));
            Assert.Null(await repository.UpdateJobStatusByJobNo("NONE", JobStatus.Cancelled));
        }

        [Fact]
        public async Task JobTasksV2TakeTheQuickFilterAsKeyword()
        {
            using var db = World();
            var query = Mui();
            // The limit is midnight on 1 March, which keeps both of C1's jobs, so only the keyword
            // "jo2" narrows the page to E2.
            query.FilterModel.QuickFilterValues = ["jo2"];

            var page = await db.Get<IJobTaskV2Repository>().GetTasks("C1", query, Mar1.Date);

            Assert.Equal(("E2", 1), (Assert.Single(page.Result).ETaxNo, page.RowCount));
        }

        [Fact]
        public async Task JobDocumentsCarryTheirStatusesAndHistory()
        {
            using var db = World();
            var repository = db.Get<IJobTaskDetailRepository>();

            // "buyer one" is expected to match D1 through its buyer name.
            var page = await repository.GetByTaskNo("E1", Grid("buyer one", "DocumentNo"), "C1", Mar1);
            var history = await repository.GetTaskDetail("E1", "D1", "C1");

            var d1 = Assert.Single(page.Result);
            // D1's product P1 is XML only, so its PDF status is 0, while its XML status follows
            // the document's 9999.
            Assert.Equal(("D1", 4002, 0, 2002, 9999, 0), (d1.DocumentNo, d1.TransferRdStatus, d1.SmsDeliveryStatus, d1.EmailDeliveryStatus, d1.XmlStatus, d1.PdfStatus));
            // The history count of 2 comes from D1's two history rows.
            Assert.Equal(("T01", 9999, 2), (history.DocumentType, history.StatusId, history.HistoryCount));
            Assert.Null(await repository.GetTaskDetail("E1", "D1"));
            // Documents created exactly at Mar1 drop out once the limit is one second later.
            Assert.Empty((await repository.GetByTaskNo("E1", Grid(), "C1", Mar1.AddSeconds(1))).Result);
        }

        [Fact]
        public async Task JobDocumentsV2AndTheirExportFilteredByStatus()
        {
            using var db = World();
            var repository = db.Get<IJobTaskDetailV2Repository>();

            var page = await repository.GetByTaskNo("E2", Mui());
            // Filtering on XML status 9100 keeps only cancelled D2 of E1's two documents.
            var export = await repository.GetJobDetailReportSummaryXlsx("C1", "E1", new ReportQueryXlsx { XmlStatus = [9100] });
            var counts = await repository.GetReportJobTaskDetailCount("C1", Mui());

            var d3 = Assert.Single(page.Result);
            // P2 handles both XML and PDF, so D3 carries 9999 for each.
            Assert.Equal(("D3", 4001, 9999, 9999), (d3.DocumentNo, d3.TransferRdStatus, d3.XmlStatus, d3.PdfStatus));
            Assert.Equal("D2", Assert.Single(export).DocumentNo);
            Assert.Null(await repository.GetJobDetailReportSummaryXlsx("NONE", "E1", new ReportQueryXlsx()));
            // C1 has three T01 documents, but the count given for them is 2, matching D1 and D3,
            // with cancelled D2 left out.
            Assert.Equal(("T01", 2), (Assert.Single(counts.Result).DocumentType, counts.Result.First().TotalDocument));
        }

        [Fact]
        public async Task VatReportsSumTheCompletedDocumentsOfEachJobOrder()
        {
            using var db = World();
            var repository = db.Get<IReportRepository>();

            // Only completed documents are summed: JO1 gives 100 with VAT 7 from D1 alone, and JO2
            // gives 200 with VAT 14.
            var summaries = await repository.GetReportVatSummaries("C1", Grid());
            var details = await repository.GetReportVatDetail("C1", "JO1", Grid());
            // DateCreated is the job's creation date, 2 March for JO2.
            var summary = await repository.GetReportVatSummary("C1", "JO2");

            Assert.Equal([("JO1", 1, 100m, 7m), ("JO2", 1, 200m, 14m)], summaries.Result.Select(r => (r.JobOrderNo, r.TotalDocument, r.TotalAmount, r.VatAmount)).OrderBy(r => r.JobOrderNo));
            Assert.Equal(("D1", "JO1", 100m), (Assert.Single(details.Result).DocumentNo, details.Result.First().JobOrderNo, details.Result.First().TotalAmount));
            Assert.Equal((Mar1.AddDays(1), 200m), (summary.DateCreated, summary.TotalAmount));
        }

        [Fact]
        public async Task ReportsV2ReadTheTaxDailyAndDateDocumentViews()
        {
            using var db = World();
            var repository = db.Get<IReportV2Repository>();

            var tax = await repository.GetReportTax("C1", Mui());
            var daily = await repository.GetReportDailySummaries("C1", Mui());
            // A time of 14:00 on 2 March still selects that whole day, so only D3 of JO2 comes
            // back.
            var details = await repository.GetReportDailyDetails("C1", Mar1.AddDays(1).AddHours(5), Mui());
            // On 29 February P1 has D1 and cancelled D2, and the expected count is 1.
            var dateDocuments = await repository.GetProductDailyReportDateDocuments("C1", "P1", "T1", Mar1.Date.AddDays(-1));
            // A start at 10:00 on 1 March drops JO1, created at 9:00, and keeps JO2.
            var dailyXls = await repository.GetDailySummaryXlsL("C1", new ReportQueryXlsx { StartDate = Mar1.AddHours(1) });
            // An end on 28 February falls before every document and job date, so the export is
            // empty.
            var taxXls = await repository.GetTaxSummaryXlsL("C1", new ReportQueryXlsx { EndDate = Mar1.AddDays(-2) });

            Assert.Equal([("D1", "Buyer One"), ("D3", null)], tax.Result.Select(r => (r.DocumentNo, r.BuyerName)).OrderBy(r => r.DocumentNo));
            Assert.Equal(2, daily.RowCount);
            Assert.Equal(("D3", "JO2", 14m), (Assert.Single(details.Result).DocumentNo, details.Result.First().JobOrderNo, details.Result.First().VatAmount));
            Assert.Equal(1, dateDocuments.TotalDocument);
            Assert.Equal("JO2", Assert.Single(dailyXls).JobOrderNo);
            Assert.Empty(taxXls);
            Assert.Null(await repository.GetTaxSummaryXlsL("NONE", new ReportQueryXlsx()));
        }

        [Fact]
        public async Task TransferReportsListTheDocumentsWithAnRdStatus()
        {
            using var db = World();
            // The paged call is expected to return one row, D3, out of a total count of 2.
            var paging = new PagingViewModel(1, 1);

            var page = await db.Get<ITransferRepository>().GetTransferReports("C1", Grid());
            var paged = await db.Get<ITransferRepository>().GetTransferReports("C1", paging);
            // The lower bound is 9:00 on 4 March, and the upper bound is a bare date string for
            // that day. D1, processed at exactly 9:00 on 4 March, is expected to fall within both,
            // so the upper bound covers the whole day.
            var processed = await db.Get<ITransferV2Repository>().GetTransferReports("C1", Mui(
                new MuiDataGridFilterItem { Field = "dateProcessed", Operator = "onOrAfter", Value = Mar1.AddDays(3) },
                new MuiDataGridFilterItem { Field = "dateProcessed", Operator = "onOrBefore", Value = "2024-03-04" }));

            Assert.Equal([("D1", 4002, "JO1"), ("D3", 4001, "JO2")], page.Result.Select(r => (r.DocumentNo, r.StatusId, r.JobOrderNo)).OrderBy(r => r.DocumentNo));
            var d1 = page.Result.First(r => r.DocumentNo == "D1");
            // D1's start and processed times are its delivery report's DateCreated and
            // DateModified.
            Assert.Equal((Mar1.AddDays(2), Mar1.AddDays(3), "Service Provider"), (d1.DateStarted, d1.DateProcessed, d1.Channel));
            Assert.Equal(("D3", 2), (Assert.Single(paged.Result).DocumentNo, paged.Count));
            Assert.Equal("D1", Assert.Single(processed.Result).DocumentNo);
        }

        [Theory]
        [InlineData("email", "D2")]
        [InlineData("sms", "D3")]
        [InlineData("vat", "JO1")]
        [InlineData("tax", "D3")]
        [InlineData("daily", "JO2")]
        [InlineData("details", "D1,D5")]
        [InlineData("transfer", "D3,D1")]
        public async Task GridsCompareNumbersAsNumbersAndReadOneTypePerColumn(string grid, string expected)
        {
            using var db = World();
            // D5 adds a completed 40 to JO1, a number that sorts above 100 or 150 when read as
            // text.
            db.Seed(Doc("E1", "D5", "C1", 9999, 40m, "P1"));
            SyncfusionDataAdapterRequest Where(string field, string op, string value) => new() { Take = 10, Where = [new() { IsComplex = true, Predicates = [new() { Field = field, Operator = op, Value = value }] }] };
            var above150 = Mui(new MuiDataGridFilterItem { Field = "totalAmount", Operator = ">", Value = "150" });
            var reports = db.Get<IReportV2Repository>();

            // Read as numbers, the expected results follow. Group 3 is D2 (2001), and SMS group 0
            // is D3. JO1 now has two completed documents. Only D3 exceeds 150, and the daily
            // totals are JO1 140 and JO2 200. D1 (100) is placed before D5 (40). D3 has no
            // delivery report and sorts before D1, which started on 3 March.
            var rows = grid switch
            {
                "email" => (await db.Get<IEmailDeliveryReportRepository>().GetEmailReportSummary("C1", Where("StatusGroup", "equal", "3"), Mar1)).Result.Select(r => r.DocumentNo),
                "sms" => (await db.Get<ISmsDeliveryReportRepository>().GetSmsReportSummary("C1", Where("StatusGroup", "equal", "0"), Mar1)).Result.Select(r => r.DocumentNo),
                "vat" => (await db.Get<IReportRepository>().GetReportVatSummaries("C1", Where("TotalDocument", "greaterthan", "1"))).Result.Select(r => r.JobOrderNo),
                "tax" => (await reports.GetReportTax("C1", above150)).Result.Select(r => r.DocumentNo),
                "daily" => (await reports.GetReportDailySummaries("C1", above150)).Result.Select(r => r.JobOrderNo),
                "details" => (await reports.GetReportDailyDetails("C1", Mar1, new() { PageSize = 10, SortModel = [new() { Field = "totalAmount", Sort = "desc" }] })).Result.Select(r => r.DocumentNo),
                _ => (await db.Get<ITransferRepository>().GetTransferReports("C1", new SyncfusionDataAdapterRequest { Take = 10, Sorted = [new() { Name = "DateStarted" }] })).Result.Select(r => r.DocumentNo),
            };

            Assert.Equal(expected, string.Join(",", rows));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("")]
        public async Task NoCompanyCodeOrKeywordMeansAny(string none)
        {
            using var db = World();

            // With no company code, E3's document D4 is returned even though it belongs to C2.
            var documents = await db.Get<IJobTaskDetailRepository>().GetByTaskNo("E3", Grid(), none, Mar1);
            // All three jobs count: E1 and E3 at exactly the 9:00 limit, and E2 a day later.
            var tasks = await db.Get<IJobTaskRepository>().GetTasks(none, Grid(), Mar1);
            var companies = await db.Get<ICompanyV2Repository>().GetCompaniesXlsx("C1", new ReportQueryXlsx { Keyword = none });

            Assert.Equal("D4", Assert.Single(documents.Result).DocumentNo);
            Assert.Equal(3, tasks.Count);
            Assert.Equal(2, companies.Count);
        }

        [Theory]
        [InlineData("C1", 0)]
        [InlineData("SC03345", 1)]
        public async Task TransferReportsV2BoundTheProcessedDaysOrForSc03345TheIssuedDays(string company, int rows)
        {
            // Uses a bare database instead of World, so the company code under test owns the only
            // job, document and delivery report.
            using var db = new TestDb();
            db.Seed(Job("E1", company, "JO1", Mar1), Doc("E1", "D1", company, 9999, 1m, "P1", 4002, "CV1"),
                new RdDeliveryReport { ConversationId = "CV1", DateCreated = Mar1.AddDays(3) });
            // Both bounds are 29 February, the document's date. The delivery report is dated 4
            // March, so the window catches the row only when the company's rows are bounded by the
            // document date.
            var issuedDay = new MuiDataGridFilterItem { Field = "dateProcessed", Operator = "onOrAfter", Value = Mar1.Date.AddDays(-1) };

            var page = await db.Get<ITransferV2Repository>().GetTransferReports(company, Mui(issuedDay,
                new MuiDataGridFilterItem { Field = "dateProcessed", Operator = "onOrBefore", Value = Mar1.Date.AddDays(-1) }));

            Assert.Equal(rows, page.RowCount);
        }
    }
}
