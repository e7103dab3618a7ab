/*
 * A request keyed by the Guid JobTaskRequestId, which is set explicitly in ValdaRiaDbContext. It
 * holds the company, LiffId, LineUserId, guest id, status, document URI and creation time.
 */
namespace valdaRia.Domain.Core.Models
{
    public class JobTaskRequests
    {
        public Guid JobTaskRequestId { get; set; }
        public string CompanyCode { get; set; }
        public string LiffId { get; set; }
        public string LineUserId { get; set; }
        public string GuestGuId { get; set; }
        public int StatusId { get; set; }
        public Uri DocumentUri { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
