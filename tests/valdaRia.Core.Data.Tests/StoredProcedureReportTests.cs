/*
 * Integration tests for the report repositories, which run their queries against a seeded test
 * database and check the rows, counts and totals that come back. Every test builds a fresh
 * database from ProcRows fixtures, resolves one repository interface from it and compares the
 * result with a compact string or tuple. Test data is built so that each seeded row is either kept
 * or dropped by exactly one filter. That way a wrong company, product, template, status or date
 * bound shows up as a changed expected value.
 */
using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Domain.ViewModels.Dashboard;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;
using Xunit;
using static valdaRia.Core.Data.Tests.ProcRows;

namespace valdaRia.Core.Data.Tests
{
    public class StoredProcedureReportTests
    {
        /// <summary>
        /// Shared token for repository calls that take a CancellationToken; the tests never cancel.
        /// </summary>
        private static readonly CancellationToken None = CancellationToken.None;

        /// <summary>
        /// Each row but D1 differs from D1 in a single field, so each filter of the daily report
        /// has one row that only it removes; X1 belongs to another company.
        /// </summary>
        private static object[] Daily() =>
        [
            Doc("D1"), Doc("D2", d => d.TemplateNo = "02"), Doc("D3", d => d.DateDocument = D(2)), Doc("D4", d => d.ProductCode = "P2"),
            Doc("D5", d => d.DateDocument = D(1, 23)), Other("X1")
        ];

        /// <summary>
        /// Formats status counts as "status:count" pairs joined by commas, in the order the
        /// repository returns them, so the assertions check the ordering too.
        /// </summary>
        private static string Counts(IEnumerable<DashboardDeliveryStatusCount> rows) =>
            string.Join(",", rows.Select(r => $"{r.StatusId}:{r.Count}"));

        [Fact]
        public async Task DailyReportForADateListsThatDaysDocumentsOfTheProductAndTemplate()
        {
            using var db = Db(Daily());
            // D2 fails the "01" template, D4 the P1 product, D3 falls on the next day and X1 is
            // another company's row, so only D1 and D5 (late on the same day) remain.
            var page = await db.Get<IJobTaskDetailV2Repository>().GetJobTaskDetailsForDate("C1", "P1", "01", "01-03-2024", Grid());

            var d1 = page.Result.First();
            Assert.Equal(("D1,D5", 2), (Nos(page.Result, r => r.DocumentNo), page.RowCount));
            Assert.Equal(("E1", "T01", "01", 9999, D(1)), (d1.EtaxNo, d1.DocumentType, d1.TemplateNo, d1.StatusId, d1.DateDocument));
        }

        [Fact]
        public async Task DailyReportWithoutOptionalFiltersReturnsTheWholeWindow()
        {
            using var db = Db(Daily());
            // With the optional filter null and a two-day window, every C1 row is returned,
            // including those from other templates and products; only X1 is left out.
            var rows = await db.Get<IStoreProcedureRepository>().DataGridDailyReport("C1", null, D(1), D(2));

            Assert.Equal("D1,D2,D4,D5,D3", Nos(rows, r => r.DocumentNo));
            // The repository must close the connection it opened, so the state is checked after
            // the call.
            Assert.Equal(System.Data.ConnectionState.Closed, db.Connection.State);
        }

        [Fact]
        public async Task DocumentsByDateCarryTheirCancellationDate()
        {
            using var db = Db(Doc("D1"), Doc("D2", d => d.StatusId = 9100), Doc("D3", d => d.DateDocument = D(2)),
                new JobTaskDetailHistory { EtaxNo = "E1", DocumentNo = "D2", StatusId = 1006, DateCreated = D(1) },
                new JobTaskDetailHistory { EtaxNo = "E1", DocumentNo = "D2", StatusId = 9100, DateCreated = D(3) },
                new JobTaskDetailHistory { EtaxNo = "E1", DocumentNo = "D1", StatusId = 9999, DateCreated = D(1) });
            // The window covers only day 1, so D3 is dropped.
            var rows = await db.Get<IJobTaskDetailV2Repository>().GetJobTaskByDateDocumentAsync("C1", D(1), D(1, 23));

            Assert.Equal("D1,D2", Nos(rows, r => r.DocumentNo));
            // D2's cancellation date is the date of its 9100 history entry (D(3)), not its 1006
            // entry; D1 has no 9100 entry, so its cancellation date stays null.
            Assert.Equal((null, D(3), 9100, "C1"), (rows[0].DateCancelled, rows[1].DateCancelled, rows[1].StatusId, rows[1].CompanyCode));
        }

        [Theory]
        [InlineData(1, null, "2024-03-01 2 1 1|2024-03-02 1 1 0|2024-04-05 1 1 0")]
        [InlineData(2, null, "2024-03-01 3 2 1|2024-04-01 1 1 0")]
        [InlineData(3, null, "2024-01-01 4 3 1")]
        [InlineData(2, 2, "2024-03-01 3 2 1")]
        public void TransactionSummaryCountsEachPeriod(int datePart, int? endDay, string expected)
        {
            using var db = Db(Doc("D1"), Doc("D2", d => { d.StatusId = 2000; d.DateCreated = D(1, 15); }), Doc("D3", d => d.DateCreated = D(2)),
                Doc("D4", d => d.DateCreated = D(5, 0, 4)), Other("X1"));
            // The date part selects daily, monthly or yearly buckets, as the expected strings
            // show. Traced daily: 2024-03-01 holds D1 and D2, so the total is 2, with D1 counted
            // as success and D2 (status 2000) as error. An end day of 2 drops the April row that
            // D4 produces.
            var rows = db.Get<IStoreProcedureRepository>().TransactionSummary("C1", datePart, D(1), endDay == null ? null : D(endDay.Value));

            Assert.Equal(expected, string.Join("|", rows.Select(r => $"{r.Period:yyyy-MM-dd} {r.Total} {r.Success} {r.Error}")));
        }

        [Theory]
        [InlineData(JobSummaryType.Job, "3 1 1 1")]
        [InlineData(JobSummaryType.Document, "4 1 1 1")]
        public void JobSummaryCountsJobsOrDocumentsByOutcome(JobSummaryType type, string expected)
        {
            // In document mode the four C1 documents give a total of 4. The buckets match 9999 as
            // success, 2000 as error and 1006 as pending, so the 9100 document counts only toward
            // the total.
            using var db = Db(Doc("D1"), Doc("D2", d => d.StatusId = 1006), Doc("D3", d => d.StatusId = 9100), Doc("D4", d => d.StatusId = 2000), Other("X1"),
                new JobTask { EtaxNo = "E3", CompanyCode = "C1", StatusId = 1006, DateCreated = D(2) }, new JobTask { EtaxNo = "E4", CompanyCode = "C1", StatusId = 2000, DateCreated = D(2) },
                new JobTask { EtaxNo = "E5", CompanyCode = "C1", StatusId = 2000, DateCreated = D(1, 0, 2) });
            var summary = db.Get<IStoreProcedureRepository>().JobSummary("C1", type, D(1));

            Assert.Equal(expected, $"{summary.Total} {summary.Success} {summary.Error} {summary.Pending}");
        }

        [Fact]
        public async Task FixIssueStatusCopiesTheLatestDeliveryStatusOfTheRangesDocuments()
        {
            using var db = Db(Doc("D1", d => d.SmsstatusId = 2001), Doc("D2", d => d.DateCreated = D(5)),
                Email("D1", 2001, 1), Email("D1", 2002, 2), Email("D2", 2002, 5), Sms("D1", 2003, 1));
            // D1 takes its latest e-mail status (2002 beats the earlier 2001) and its SMS status
            // 2003. D2 was created outside the one-day range, so its e-mail status stays null
            // despite a 2002 e-mail.
            await db.Get<IStoreProcedureRepository>().FixIssueStatus(D(1), D(1));

            var docs = await db.Context.JobTaskDetails.AsNoTracking().OrderBy(d => d.DocumentNo).ToListAsync();
            Assert.Equal((2002, 2003, null), (docs[0].EmailStatusId, docs[0].SmsstatusId, docs[1].EmailStatusId));
        }

        [Theory]
        [InlineData(null, "2001:1,2002:1,2003:1")]
        [InlineData("dateDocument", "2001:1,2002:2,2003:1")]
        public async Task DashboardEmailCountCountsEachStatusInTheRange(string dateField, string expected)
        {
            using var db = Db(Mails());
            // A null date field and "dateDocument" filter on different dates, which changes the
            // 2002 count from 1 to 2.
            var rows = await db.Get<IStoreProcedureRepository>().GetDashboardEmailCountAsync("C1", D(1), D(3, 23), dateField, None);

            Assert.Equal(expected, Counts(rows));
        }

        [Fact]
        public async Task DashboardSmsCountCountsEachStatusOfTheCompany()
        {
            using var db = Db(Doc("D1"), Sms("D1", 2002, 1), Sms("D2", 2002, 2), Sms("D3", 2003, 4), Sms("X1", 2002, 1, "C2"));
            // D2 and D3 have no document row, yet D2's SMS is still counted. D3 falls outside the
            // range and X1 belongs to company C2, leaving 2002:2.
            var rows = await db.Get<IStoreProcedureRepository>().GetDashboardSmsCountAsync("C1", D(1), D(3), "dateSent", None);

            Assert.Equal("2002:2", Counts(rows));
        }

        [Fact]
        public async Task DashboardTransferRdCountsEachRdStatus()
        {
            using var db = Db(RdDocs());
            var rows = await db.Get<IStoreProcedureRepository>().GetDashboardTransferRdAsync("C1", D(2), D(3), "dateDocument", None);

            Assert.Equal("4001:1,4004:1", Counts(rows));
        }

        [Fact]
        public async Task DashboardMetricTotalsTheRange()
        {
            using var db = Db(Doc("D1"), Doc("D2", d => { d.RdstatusId = 4001; d.DateCreated = D(2); }), Doc("D3", d => d.DateCreated = D(4)), Other("X1"),
                Email("D1", 2002, 1), Email("X1", 2002, 1, 10, "E2"), Sms("D1", 2002, 2), Sms("D3", 2002, 4));
            // Only D1 and D2 are in range, giving 2 documents but 1 job. There is 1 e-mail,
            // because X1's belongs to another company, 1 SMS, because D3's is on day 4, and 1 RD
            // transfer, from D2's 4001 status.
            var metric = await db.Get<IStoreProcedureRepository>().GetDashboardMetricAsync("C1", D(1), D(2, 23), null, None);

            Assert.Equal((1, 2, 1, 1, 1), (metric.TotalJob, metric.TotalDocument, metric.TotalEmail, metric.TotalSms, metric.TotalTransferRd));
        }

        [Fact]
        public async Task DashboardTransactionsCountTheYearsCompletedDocumentsPerMonthAndType()
        {
            using var db = Db(Doc("D1"), Doc("D2", d => d.DocumentType = "T02"), Doc("D3", d => d.DateCreated = D(5, 0, 4)), Doc("D4", d => d.StatusId = 2000),
                Doc("D5", d => d.DateCreated = new DateTime(2023, 3, 1)), Other("X1"));
            // D2 has another type, D4 failed with 2000, D5 is from 2023 and X1 is another
            // company's row. That leaves D1 in March and D3 in April, one each.
            var rows = await db.Get<IStoreProcedureRepository>().GetDashboardTransactionsAsync("C1", 2024, "T01", null, None);

            Assert.Equal("3 T01 1|4 T01 1", string.Join("|", rows.Select(r => $"{r.Month} {r.DocumentType} {r.Count}")));
        }

        // D1 both ways, D2 and D4 e-mail, D3 SMS, D6 neither; D5 failed; X1 of another client.
        private static object[] Deliveries() =>
        [
            Doc("D1", d => { d.EmailStatusId = 2002; d.SmsstatusId = 2002; }), Doc("D2", d => { d.EmailStatusId = 2002; d.DateCreated = D(2, 20); }),
            Doc("D3", d => { d.SmsstatusId = 2002; d.DateCreated = D(2); }), Doc("D4", d => { d.EmailStatusId = 2002; d.DateCreated = D(3); }),
            Doc("D5", d => { d.EmailStatusId = 2002; d.StatusId = 2000; }), Doc("D6"), Other("X1")
        ];

        [Fact]
        public async Task TransactionCountOfAClientCountsBothWaysIntoEachChannel()
        {
            using var db = Db(Deliveries());
            // Days 1 to 2 include D1, D2, D3, D5 and D6; failed D5 is excluded, giving 4 jobs. D1
            // counts in both channels: e-mail D1 and D2, SMS D1 and D3.
            var counts = await db.Get<ITransactionRepository>().GetTransactionCountAsync(new TransactionReportRequestModel { StartDate = D(1), EndDate = D(2), ClientId = 7 });

            Assert.Equal((7, 4, 2, 2), (counts.ClientId, counts.JobQty, counts.EmailQty, counts.SmsQty));
        }

        [Fact]
        public async Task TransactionCountOfACompanyHasNoDateBounds()
        {
            using var db = Db(Deliveries());
            // Without dates, D4 on day 3 joins, giving 5 jobs and 3 e-mails; failed D5 and
            // other-company X1 are still left out.
            var counts = await db.Get<ITransactionRepository>().GetTransactionCountByCompanyCodeAsync("C1");

            Assert.Equal(("C1", 5, 3, 2), (counts.CompanyCode, counts.JobQty, counts.EmailQty, counts.SmsQty));
        }

        [Fact]
        public async Task EmailCountCountsEachStatusGroupAndLeavesCancelledOutOfTheTotal()
        {
            using var db = Db(Mails());
            var repo = db.Get<ITransactionV2Repository>();
            var counts = await repo.GetDocumentByEmailCount("C1", Filtered("dateStart=2024-03-01|2024-03-04"), None);

            // Cancelled e-mails get their own count but are not added to the total: 1 + 1 + 1 = 3.
            // A range with no end date returns null instead of counts.
            Assert.Equal((1, 1, 1, 1, 3), (counts.Queuing, counts.Success, counts.Error, counts.Cancel, counts.Total));
            Assert.Null(await repo.GetDocumentByEmailCount("C1", Filtered("dateStart=2024-03-01|"), None));
        }

        [Fact]
        public async Task SmsCountCountsEachStatusGroupOfTheRange()
        {
            using var db = Db(Doc("D1"), Doc("D2"), Sms("D1", 2002, 1), Sms("D2", 2001, 2), Sms("D3", 9999, 2), Sms("D4", 2003, 3));
            var counts = await db.Get<ITransactionV2Repository>().GetDocumentBySmsCount("C1", Filtered("dateStart=2024-03-01|2024-03-02"), None);

            // D4's SMS falls on day 3, outside the range. The remaining rows fit 2001 as queuing,
            // 2002 as success and 9999 as cancel, and the cancelled one is left out of the total
            // of 2.
            Assert.Equal((1, 1, 0, 1, 2), (counts.Queuing, counts.Success, counts.Error, counts.Cancel, counts.Total));
        }

        [Fact]
        public async Task RdCountCountsEachStatusGroupOfTheRange()
        {
            using var db = Db(RdDocs());
            var counts = await db.Get<ITransactionV2Repository>().GetDocumentByRdStatusCount("C1", Filtered("issueDate=2024-03-01|2024-03-02"), None);

            Assert.Equal((0, 1, 1, 1, 1), (counts.Scheduled, counts.Pending, counts.Success, counts.Rejected, counts.Cancel));
        }

        [Fact]
        public async Task TransactionCountByCompanyCountsCompletedDocumentsThroughTheEndDay()
        {
            using var db = Db(Deliveries());

            // D2 is created late on day 2 and is still counted, so the end day is inclusive. D4
            // (day 3), failed D5 and X1 are excluded, which leaves 4.
            Assert.Equal(4, await db.Get<ITransactionV2Repository>().GetTransactionCountByCompany("C1", "2024-03-01", "2024-03-02", None));
        }
    }
}
