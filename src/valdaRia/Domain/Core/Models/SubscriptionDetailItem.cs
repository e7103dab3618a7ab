/*
 * An item code and type listed under a plan code. IsActive is an int, so test it as IsActive == 1
 * rather than as a bool.
 */
namespace valdaRia.Domain.Core.Models
{
    public class SubscriptionDetailItem
    {
        public int Id { get; set; }
        public string PlanCode { get; set; }
        public int Type { get; set; }
        public string ItemCode { get; set; }
        /// <summary>
        /// 1 when active.
        /// </summary>
        public int IsActive { get; set; }
    }
}
