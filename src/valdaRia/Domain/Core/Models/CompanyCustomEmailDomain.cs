/*
 * Pairs a company code with an e-mail domain and a basic domain, plus created and optional
 * modified dates.
 */
namespace valdaRia.Domain.Core.Models
{
    public class CompanyCustomEmailDomain
    {
        public int Id { get; set; }
        public string CompanyCode { get; set; }
        public string EmailDomain { get; set; }
        public string BasicDomain { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime? DateModified { get; set; }
    }
}
