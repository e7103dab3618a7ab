/*
 * Tests the certificate and certificate detail repositories against a fresh TestDb per test.
 * Seeded loads six certificates that differ in company code, tax id and active flag, and returns
 * the database together with the repository it resolves. Each test calls the repository and then
 * reads the table back through db.Context to check which certificate ids changed. Ids sorts the
 * ids, so the order in which the repository returns rows does not matter.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Interfaces.V2;
using valdaRia.Domain.Core.Models;
using Xunit;

namespace valdaRia.Core.Data.Tests
{
    public class CompanyCertificateTests
    {
        /// <summary>
        /// Shared by rows 1 and 2 only, because Cert gives this Guid when the id is below 3 and a
        /// fresh Guid otherwise, so a batch lookup should return exactly those two.
        /// </summary>
        private static readonly Guid Batch = Guid.NewGuid();

        private static CompanyCertificate Cert(int id, string company, string taxId, bool? active, string status = "Pending") =>
            new() { CertificateId = id, CompanyCode = company, TaxId = taxId, IsActive = active, TransactionStatus = status, BatchId = id < 3 ? Batch : Guid.NewGuid() };

        // 1, 2: C1/T1 active; 3: C1/T1 inactive; 4: C1/T2 active; 5: C2/T1 active; 6: C1/T1 no flag.
        private static (TestDb, ICompanyCertificateRepository) Seeded()
        {
            var db = new TestDb();
            db.Seed(Cert(1, "C1", "T1", true), Cert(2, "C1", "T1", true), Cert(3, "C1", "T1", false),
                Cert(4, "C1", "T2", true), Cert(5, "C2", "T1", true), Cert(6, "C1", "T1", null));
            // The caller owns the returned TestDb and disposes it with a using declaration.
            return (db, db.Get<ICompanyCertificateRepository>());
        }

        private static int[] Ids(IEnumerable<CompanyCertificate> rows) => rows.Select(c => c.CertificateId).Order().ToArray();

        /// <summary>
        /// Loads the whole table and filters it in memory with the delegate, so the check sees
        /// stored values and not a translated query.
        /// </summary>
        private static int[] Where(TestDb db, Func<CompanyCertificate, bool> test) => Ids(db.Context.CompanyCertificates.ToList().Where(test));

        [Fact]
        public async Task AddCompanyCertificateAsyncStoresTheRow()
        {
            var (db, repo) = Seeded();
            using var _ = db;

            Assert.True(await repo.AddCompanyCertificateAsync(Cert(0, "C3", "T3", true), default));

            // Clearing the tracker makes the next query build the row from stored values instead
            // of reusing an instance the repository already tracks.
            db.Context.ChangeTracker.Clear();
            Assert.Equal("C3", db.Context.CompanyCertificates.Single(c => c.TaxId == "T3").CompanyCode);
        }

        [Fact]
        public async Task UpdateCompanyCertificatesAsyncWritesDetachedRows()
        {
            var (db, repo) = Seeded();
            using var _ = db;
            var row = await repo.GetByIdAsync(3, default);
            row.TransactionStatus = "Paid";

            // Only row 3 was changed, so only row 3 should read back as Paid.
            Assert.True(await repo.UpdateCompanyCertificatesAsync(new List<CompanyCertificate> { row }, default));

            db.Context.ChangeTracker.Clear();
            Assert.Equal(new[] { 3 }, Where(db, c => c.TransactionStatus == "Paid"));
        }

        [Fact]
        public async Task UpdateCompanyCertificatesAsyncWithNothingIsFalse()
        {
            var (db, repo) = Seeded();
            using var _ = db;

            Assert.False(await repo.UpdateCompanyCertificatesAsync(new List<CompanyCertificate>(), default));
        }

        [Fact]
        public async Task LookupsReturnTheMatchingRows()
        {
            var (db, repo) = Seeded();
            using var _ = db;

            // Tax id T1 matches rows 1, 2, 3, 5 and 6, whatever their company or active flag.
            Assert.Equal(new[] { 1, 2, 3, 5, 6 }, Ids(await repo.GetByTaxIdAsync("T1", default)));
            Assert.Equal(new[] { 1, 2 }, Ids(await repo.GetByBatchIdAsync(Batch, default)));
            // Of the C1/T1 rows, 3 is false and 6 has no flag, so only 1 and 2 count as the active
            // batch.
            Assert.Equal(new[] { 1, 2 }, Ids(await repo.GetActiveBatch("C1", "T1", default)));
            Assert.Equal("T2", (await repo.GetByIdAsync(4, default)).TaxId);
            Assert.Null(await repo.GetByIdAsync(99, default));
        }

        [Fact]
        public async Task SetInActiveAllByTaxIdAsyncDeactivatesOnlyThatTaxId()
        {
            var (db, repo) = Seeded();
            using var _ = db;

            Assert.True(await repo.SetInActiveAllByTaxIdAsync("T1", default));

            // Deactivating T1 also reaches row 5 of company C2, leaving only row 4 (C1/T2) active.
            Assert.Equal(new[] { 4 }, Where(db, c => c.IsActive == true));
            // The test expects a repeat call on the same tax id to return false.
            Assert.False(await repo.SetInActiveAllByTaxIdAsync("T1", default));
        }

        [Fact]
        public async Task CancelAllByCompanyCodeAsyncDeactivatesOnlyThatCompany()
        {
            var (db, repo) = Seeded();
            using var _ = db;

            Assert.True(await repo.CancelAllByCompanyCodeAsync("C1", default));

            // Row 6 keeps its null flag, so the cancel only changes C1 rows that were flagged
            // true.
            Assert.Equal(new[] { 5 }, Where(db, c => c.IsActive == true));
            Assert.Equal(new[] { 6 }, Where(db, c => c.IsActive == null));
            Assert.False(await repo.CancelAllByCompanyCodeAsync("C1", default));
        }

        [Fact]
        public async Task UpdatePaidAllByCompanyCodeAsyncMarksOnlyActiveRowsOfThatCompany()
        {
            var (db, repo) = Seeded();
            using var _ = db;

            Assert.True(await repo.UpdatePaidAllByCompanyCodeAsync("C1", default));

            // Rows 3 (false) and 6 (null) belong to C1 but stay Pending, because only the active
            // rows are marked Paid.
            Assert.Equal(new[] { 1, 2, 4 }, Where(db, c => c.TransactionStatus == "Paid"));
            Assert.False(await repo.UpdatePaidAllByCompanyCodeAsync("C9", default));
        }

        [Fact]
        public async Task CertificateDetailsOfAProfileAndItsActiveOne()
        {
            using var db = new TestDb();
            // Profile 1 has one inactive and one active detail, and profile 2 has a single detail
            // that the profile 1 lookups must not return.
            db.Seed(new CertificateDetail { CompanyProfileId = 1, SerialNumber = "S1", IsActive = false }, new CertificateDetail { CompanyProfileId = 1, SerialNumber = "S2", IsActive = true },
                new CertificateDetail { CompanyProfileId = 2, SerialNumber = "S3", IsActive = true });
            var repo = db.Get<ICertificateDetailRepository>();

            Assert.Equal(["S1", "S2"], (await repo.GetByCompanyByProfileIdAsync(1, default)).Select(c => c.SerialNumber).Order());
            Assert.Equal("S2", (await repo.GetActiveByProfileIdAsync(1, default)).SerialNumber);
            // Profile 3 has no details, so there is no active one.
            Assert.Null(await repo.GetActiveByProfileIdAsync(3, default));
        }
    }
}
