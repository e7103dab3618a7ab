/*
 * A company's named e-mail template with audit fields and its per-language contents. EF takes
 * EmailTemplateId as the key by naming convention.
 */
namespace valdaRia.Domain.Core.Models
{
    public class EmailTemplate
    {
        public int EmailTemplateId { get; set; }
        public string CompanyCode { get; set; }
        public string TemplateName { get; set; }
        public bool IsDefault { get; set; }
        public bool IsActive { get; set; }
        public DateTime DateCreated { get; set; }
        public string CreatedByUserId { get; set; }
        public DateTime? DateModified { get; set; }
        public string ModifiedByUserId { get; set; }
        /// <summary>
        /// Starts as an empty list, so a new template never holds a null collection; EF fills it
        /// only when contents are loaded.
        /// </summary>
        public ICollection<EmailTemplateContent> EmailTemplateContents { get; set; } = new List<EmailTemplateContent>();
    }
}
