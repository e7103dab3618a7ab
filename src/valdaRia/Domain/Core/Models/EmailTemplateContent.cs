/*
 * Subject and body of one e-mail template in one language and version. EmailTemplateId fits EF's
 * type-name-plus-Id convention, so it is the foreign key behind
 * EmailTemplate.EmailTemplateContents.
 */
namespace valdaRia.Domain.Core.Models
{
    public class EmailTemplateContent
    {
        public int EmailTemplateContentId { get; set; }
        public int EmailTemplateId { get; set; }
        public int DisplayTemplateId { get; set; }
        public string LanguageCode { get; set; }
        public int Version { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public bool IsActive { get; set; }
    }
}
