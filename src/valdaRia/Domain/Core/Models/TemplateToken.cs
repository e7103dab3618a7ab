/*
 * A token tied to a company, product and template number, with an optional active flag and audit
 * fields. A null IsActive is neither active nor inactive, so each reader chooses its meaning.
 */
namespace valdaRia.Domain.Core.Models
{
    public class TemplateToken
    {
        public int Id { get; set; }
        public string Token { get; set; }
        public string CompanyCode { get; set; }
        public string ProductCode { get; set; }
        public string TemplateNo { get; set; }
        public bool? IsActive { get; set; }
        public DateTime DateCreated { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? DateModified { get; set; }
        public string ModifiedBy { get; set; }
    }
}
