/*
 * Checks two repository UPDATEs by reading every row back afterwards. One sets CreatedBy to RETRY
 * on a job's listed documents; the other sets or clears the RD status of one document. Each test
 * seeds jobs E1 and E2 with documents D1 and D2, plus D'3 under E1, all at RD status Signed.
 * Affected rows are compared as sorted job-plus-document strings.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Domain.Core.Models;
using Xunit;

namespace valdaRia.Core.Data.Tests
{
    /// <summary>The UPDATEs built on the base repository's generator (WITH ... UPDATE ... SET).</summary>
    public class JobTaskDetailUpdateTests
    {
        /// <summary>
        /// Every document starts at status 9999 and RD status Signed, so any other RD value marks a
        /// row the update touched.
        /// </summary>
        private static JobTaskDetail Document(string etaxNo, string documentNo) => new()
        {
            EtaxNo = etaxNo, DocumentNo = documentNo, DocumentType = "388", CompanyCode = "C1", ProductCode = "P1", TemplateNo = "T1",
            SellerTaxNo = "S", SellerName = "S", BuyerNo = "B", BuyerTaxNo = "B", BuyerName = "B", CreatedBy = "api",
            StatusId = 9999, RdstatusId = (int)TransferRdStatus.Signed,
        };

        // Jobs E1 and E2 both hold documents D1 and D2; E1 also D'3 (a quote the generated text must carry).
        private static (TestDb, IJobTaskDetailRepository) Seeded()
        {
            var db = new TestDb();
            db.Seed(new JobTask { EtaxNo = "E1", JobOrderNo = "J1", CompanyCode = "C1" }, new JobTask { EtaxNo = "E2", JobOrderNo = "J2", CompanyCode = "C1" });
            db.Seed(Document("E1", "D1"), Document("E1", "D2"), Document("E1", "D'3"), Document("E2", "D1"), Document("E2", "D2"));
            return (db, db.Get<IJobTaskDetailRepository>());
        }

        /// <summary>
        /// The filter is a Func, so the rows are loaded with ToList and tested in memory. Each
        /// result reads like "E1D1".
        /// </summary>
        private static string[] Rows(TestDb db, Func<JobTaskDetail, bool> test) =>
            db.Context.JobTaskDetails.ToList().Where(test).Select(d => d.EtaxNo + d.DocumentNo).Order().ToArray();

        [Fact]
        public async Task UpdateJobTaskDetailsByDocumentsMarksTheJobsListedDocuments()
        {
            var (db, repo) = Seeded();
            using var _ = db;

            // Two rows change: D1 and D'3 under E1. D9 has no row, and the copies under E2 are
            // left alone.
            Assert.Equal(2, await repo.UpdateJobTaskDetailsByDocuments("E1", new List<string> { "D1", "D'3", "D9" }));

            Assert.Equal(new[] { "E1D'3", "E1D1" }, Rows(db, d => d.CreatedBy == "RETRY"));
        }

        [Theory]
        [InlineData(TransferRdStatus.Sent)]
        [InlineData(null)]
        public async Task UpdateRDStatusAsyncSetsTheStatusOfOneDocument(TransferRdStatus? status)
        {
            var (db, repo) = Seeded();
            using var _ = db;

            // Only the E2 copy of D1 changes, and a null status is stored as null.
            Assert.Equal(1, await repo.UpdateRDStatusAsync("E2", "D1", status));

            Assert.Equal(new[] { "E2D1" }, Rows(db, d => d.RdstatusId != (int)TransferRdStatus.Signed));
            Assert.Equal((int?)status, db.Context.JobTaskDetails.Single(d => d.EtaxNo == "E2" && d.DocumentNo == "D1").RdstatusId);
        }

        [Fact]
        public async Task UpdatesOfNoMatchingRowChangeNothing()
        {
            var (db, repo) = Seeded();
            using var _ = db;

            // D'3 exists only under E1, an empty list matches nothing, and job E9 has no rows, so
            // each call returns 0.
            Assert.Equal(0, await repo.UpdateJobTaskDetailsByDocuments("E2", new List<string> { "D'3" }));
            Assert.Equal(0, await repo.UpdateJobTaskDetailsByDocuments("E1", new List<string>()));
            Assert.Equal(0, await repo.UpdateRDStatusAsync("E9", "D1", null));

            Assert.Empty(Rows(db, d => d.CreatedBy == "RETRY" || d.RdstatusId == null));
        }
    }
}
