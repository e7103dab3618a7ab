/*
 * Returns the latest RD delivery report for one conversation id.
 */
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface IRdDeliveryReportRepository : IRepository<RdDeliveryReport>
    {
        Task<RdDeliveryReport> GetLatestByConversationIdAsync(string conversationId);
    }
}
