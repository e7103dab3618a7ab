/*
 * Returns the most recently modified delivery report for a conversation, untracked, or null when
 * none exists; rows tied on DateModified come back in no fixed order.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;
using Microsoft.EntityFrameworkCore;
using System.Linq;

namespace valdaRia.Core.Data.Repository;

public class RdDeliveryReportRepository (ValdaRiaDbContext context) : Repository<RdDeliveryReport>(context), IRdDeliveryReportRepository
{
    public Task<RdDeliveryReport> GetLatestByConversationIdAsync(string conversationId)
    {
        return DbSet
            .AsNoTracking()
            .Where(r => r.ConversationId == conversationId)
            .OrderByDescending(r => r.DateModified)
            .FirstOrDefaultAsync();
    }
}
