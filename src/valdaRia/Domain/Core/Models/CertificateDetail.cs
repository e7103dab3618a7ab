/*
 * Records a certificate's serial number and optional expiry against a company profile, by
 * CompanyProfileId.
 */
namespace valdaRia.Domain.Core.Models
{
    public class CertificateDetail
    {
        public int Id { get; set; }
        public int CompanyProfileId { get; set; }
        public string SerialNumber { get; set; }
        public DateTime? DateExpired { get; set; }
        public bool? IsActive { get; set; }
    }
}
