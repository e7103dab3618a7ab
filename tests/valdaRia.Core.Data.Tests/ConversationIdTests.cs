/*
 * Checks that GenerateConversationId numbers ids per tax id starting from 1, so the two calls for
 * the same tax id give 1 and then 2 and another tax id starts again at 1. The test runs once with
 * the connection closed and once already opened, and expects it open at the end either way.
 */
using System.Data;
using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using Xunit;

namespace valdaRia.Core.Data.Tests
{
    public class ConversationIdTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void GenerateConversationIdGivesANewIdEachCall(bool alreadyOpen)
        {
            using var db = new TestDb();
            var repo = db.Get<ITransferRepository>();
            if (alreadyOpen) db.Context.Database.OpenConnection();

            var ids = new[] { repo.GenerateConversationId("0105551234567"), repo.GenerateConversationId("0105551234567"), repo.GenerateConversationId("0994000165510") };

            Assert.Equal(new[] { "UAT-3-0105551234567-1", "UAT-3-0105551234567-2", "UAT-3-0994000165510-1" }, ids);
            Assert.Equal(ConnectionState.Open, db.Connection.State);
        }
    }
}
