/*
 * A request to send one job document again, identified by EtaxNo, DocumentNo and company, with its
 * creation time.
 */
namespace valdaRia.Domain.Core.Models
{
    public class ResendRequest
    {
        public int Id { get; set; }
        public string EtaxNo { get; set; }
        public string DocumentNo { get; set; }
        public string CompanyCode { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
