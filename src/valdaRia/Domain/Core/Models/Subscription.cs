/*
 * A company's plan subscription: plan code, transaction limit, status, start and end dates, and
 * SMS coins, together with its detail rows. SubscriptionId is its string key by EF's naming
 * convention.
 */
namespace valdaRia.Domain.Core.Models
{
    public class Subscription
    {
        public string SubscriptionId { get; set; }
        /// <summary>
        /// The company's Company.RefClientId, as text.
        /// </summary>
        public string RefClientId { get; set; }
        public string CompanyCode { get; set; }
        public string PlanCode { get; set; }
        public int LimitTransaction { get; set; }
        public int StatusId { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int SmsCoin { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime? DateModified { get; set; }
        /// <summary>
        /// Empty by default; once loaded, it holds the SubscriptionDetail rows whose SubscriptionId
        /// equals this one.
        /// </summary>
        public ICollection<SubscriptionDetail> SubscriptionDetails { get; set; } = new List<SubscriptionDetail>();
    }
}
