/*
 * A user of a company, keyed by UserId (the type name plus Id), with access level, language,
 * active flag and audit dates. CompanyCode is the foreign key behind CompanyCodeNavigation, which
 * points to Company's CompanyCode key.
 */
namespace valdaRia.Domain.Core.Models
{
    public class User
    {
        public string UserId { get; set; }
        public string CompanyCode { get; set; }
        public string DisplayName { get; set; }
        public int AccessLevel { get; set; }
        public long LanguageId { get; set; }
        public bool? IsActive { get; set; }
        public DateTime DateCreated { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? DateModified { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? DateLastLogin { get; set; }
        public Company CompanyCodeNavigation { get; set; }
    }
}
