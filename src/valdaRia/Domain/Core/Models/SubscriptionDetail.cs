/*
 * One detail row of a subscription, keyed by SubscriptionDetailId, with coin volumes held as a
 * JSON string and its timestamps.
 */
namespace valdaRia.Domain.Core.Models
{
    public class SubscriptionDetail
    {
        public string SubscriptionDetailId { get; set; }
        public string SubscriptionId { get; set; }
        public string CoinVolumeJson { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime? DateModified { get; set; }
    }
}
