/*
 * Seeds two request logs and reads them back by e-tax number and by id. Each test checks that
 * every field survives, including non-ASCII text and an empty RawData, and that a miss returns
 * null.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;
using Xunit;

namespace valdaRia.Core.Data.Tests
{
    public class RequestLogTests
    {
        /// <summary>
        /// Seeded returns the database undisposed; each test disposes it through using.
        /// </summary>
        private static TestDb Seeded()
        {
            var db = new TestDb();
            db.Seed(new RequestLog { Id = 7, Action = "Create", EtaxNo = "E1", RawData = "{\"doc\":\"ใบกำกับภาษี\"}", IsBatch = true },
                new RequestLog { Id = 8, Action = "Cancel", EtaxNo = "E2", RawData = "", IsBatch = false });
            return db;
        }

        [Fact]
        public async Task GetLogByEtaxNoReadsTheRowOrNull()
        {
            using var db = Seeded();
            var repo = db.Get<IRequestLogRepository>();

            var log = await repo.GetLogByEtaxNo("E1");

            Assert.Equal((7L, "Create", "E1", true, "{\"doc\":\"ใบกำกับภาษี\"}"), (log.Id, log.Action, log.EtaxNo, log.IsBatch, log.RawData));
            Assert.Null(await repo.GetLogByEtaxNo("E9"));
        }

        [Fact]
        public async Task GetLogByIdAsyncReadsTheRowOrNull()
        {
            using var db = Seeded();
            var repo = db.Get<IRequestLogRepository>();

            var log = await repo.GetLogByIdAsync(8);

            Assert.Equal((8L, "Cancel", "E2", false, ""), (log.Id, log.Action, log.EtaxNo, log.IsBatch, log.RawData));
            Assert.Null(await repo.GetLogByIdAsync(9));
        }
    }
}
