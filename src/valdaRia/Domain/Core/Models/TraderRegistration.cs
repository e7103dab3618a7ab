/*
 * A registration for one tax id with an optional company name, a profile code, nullable accepted
 * and active flags, and a timestamp.
 */
namespace valdaRia.Domain.Core.Models
{
    public class TraderRegistration
    {
        public int Id { get; set; }
        public string TaxId { get; set; }
        public string? CompanyName { get; set; }
        public string ProfileCode { get; set; }
        public bool? IsAccepted { get; set; }
        public bool? IsActive { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
