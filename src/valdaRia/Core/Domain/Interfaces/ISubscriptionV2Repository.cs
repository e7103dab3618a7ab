/*
 * Subscription repository with insert and update methods that return bools, where only insert
 * takes a company code, plus nullable lookups by client id and by plan code.
 */
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface ISubscriptionV2Repository : IRepository<Subscription>
    {
        Task<bool> UpdateSubscription(Subscription subscription);
        Task<bool> InsertSubscription(Subscription subscription, string companyCode);
        Task<Subscription?> GetSubscription(string refClientId);
        Task<string?> GetItemCodeByPlanCode(string planCode, int type);
    }
}
