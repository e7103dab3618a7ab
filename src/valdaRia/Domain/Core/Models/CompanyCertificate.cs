/*
 * Records a certificate against a company by CompanyCode and tax id, with a BatchId Guid and a
 * TransactionStatus string.
 */
namespace valdaRia.Domain.Core.Models
{
    public class CompanyCertificate
    {
        public int CertificateId { get; set; }
        public string CompanyCode { get; set; }
        public string TaxId { get; set; }
        public Guid BatchId { get; set; }
        public string TransactionStatus { get; set; }
        public bool? IsActive { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
