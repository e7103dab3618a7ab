/*
 * Exercises the job request repository over three seeded requests: A (C1, L1, U1, G1, status
 * 1008), B (C1, L2, U1, empty guest id, 9999) and C (C2, L1, U2, G1, 1008). Lookups compare sorted
 * Guid arrays. Tests that check persisted values clear the change tracker first, so each row is
 * read back from the store.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;
using Xunit;

namespace valdaRia.Core.Data.Tests
{
    public class JobTaskRequestsTests
    {
        /// <summary>
        /// Fresh Guids are drawn per run; only their identity matters, so results are compared
        /// after sorting.
        /// </summary>
        private static readonly Guid A = Guid.NewGuid(), B = Guid.NewGuid(), C = Guid.NewGuid();

        private static JobTaskRequests Request(Guid id, string company, string liff, string user, string guest, int status = 1008) =>
            new() { JobTaskRequestId = id, CompanyCode = company, LiffId = liff, LineUserId = user, GuestGuId = guest, StatusId = status };

        private static (TestDb, IJobTaskRequestsRepository) Seeded()
        {
            var db = new TestDb();
            db.Seed(Request(A, "C1", "L1", "U1", "G1"), Request(B, "C1", "L2", "U1", "", 9999), Request(C, "C2", "L1", "U2", "G1"));
            return (db, db.Get<IJobTaskRequestsRepository>());
        }

        private static Guid[] Ids(IEnumerable<JobTaskRequests> rows) => rows.Select(r => r.JobTaskRequestId).Order().ToArray();

        private static Guid[] Sorted(params Guid[] ids) => ids.Order().ToArray();

        [Fact]
        public async Task AddJobTaskRequestStoresAndReturnsTheRow()
        {
            var (db, repo) = Seeded();
            using var _ = db;
            var added = Request(Guid.NewGuid(), "C3", "L3", "U3", "G3");

            // The repository hands back the same instance it was given.
            Assert.Same(added, await repo.AddJobTaskRequest(added));

            db.Context.ChangeTracker.Clear();
            Assert.Equal("C3", (await repo.GetJobRequestByKey(added.JobTaskRequestId)).CompanyCode);
        }

        [Fact]
        public async Task LookupsReturnTheMatchingRows()
        {
            var (db, repo) = Seeded();
            using var _ = db;

            Assert.Equal("L2", (await repo.GetJobRequestByKey(B)).LiffId);
            Assert.Null(await repo.GetJobRequestByKey(Guid.NewGuid()));
            // Both U1 requests come back despite their different LIFF ids. L1 with C2 returns only
            // C, though A shares L1.
            Assert.Equal(Sorted(A, B), Ids(await repo.GetJobRequestByLineUserId("U1")));
            Assert.Equal(new[] { C }, Ids(await repo.GetJobRequestByLiffId("L1", "C2")));
        }

        [Fact]
        public async Task GetCountNewJobRequestCountsTheCompanysNewRequests()
        {
            var (db, repo) = Seeded();
            using var _ = db;

            // Of C1's requests only A, at the default status 1008, counts; B at 9999 does not.
            Assert.Equal(1, await repo.GetCountNewJobRequest("C1"));
        }

        [Fact]
        public async Task UpdateStatusAndUpdateDocumentUriWriteTheRow()
        {
            var (db, repo) = Seeded();
            using var _ = db;
            var uri = new Uri("https://files.example/doc.pdf");

            await repo.UpdateStatus(2002, await repo.GetJobRequestByKey(A));
            await repo.UpdateDocumentUri(uri, await repo.GetJobRequestByKey(B));

            db.Context.ChangeTracker.Clear();
            Assert.Equal(2002, (await repo.GetJobRequestByKey(A)).StatusId);
            Assert.Equal(uri, (await repo.GetJobRequestByKey(B)).DocumentUri);
        }

        [Fact]
        public async Task UpdatesOfNoRowReturnNull()
        {
            var (db, repo) = Seeded();
            using var _ = db;

            // A null row makes both updates return null rather than throw.
            Assert.Null(await repo.UpdateStatus(2002, null));
            Assert.Null(await repo.UpdateDocumentUri(new Uri("https://files.example/doc.pdf"), null));
        }

        /// <summary>
        /// Columns give the expected LINE user ids of A, B and C after setting U9. Guest G1 updates
        /// A and C across both companies. A null guest updates B, whose guest id is empty. Unknown
        /// G9 changes nothing and returns false.
        /// </summary>
        [Theory]
        [InlineData("G1", true, "U9", "U1", "U9")]
        [InlineData(null, true, "U1", "U9", "U2")]
        [InlineData("G9", false, "U1", "U1", "U2")]
        public async Task UpdateLineUserIdByGuestGuIdAsyncSetsTheGuestsRows(string guest, bool updated, string a, string b, string c)
        {
            var (db, repo) = Seeded();
            using var _ = db;

            Assert.Equal(updated, await repo.UpdateLineUserIdByGuestGuIdAsync("U9", guest));

            Assert.Equal(new[] { a, b, c }, new[] { A, B, C }.Select(id => db.Context.Set<JobTaskRequests>().Single(r => r.JobTaskRequestId == id).LineUserId));
        }
    }
}
