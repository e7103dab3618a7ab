namespace valdaRia.Core.Domain.ViewModels.Dashboard
{
    /// <summary>
    /// How many deliveries (e-mail, SMS or RD transfer) have one status.
    /// </summary>
    public class DashboardDeliveryStatusCount
    {
        public int StatusId { get; set; }
        public int Count { get; set; }
    }
}
