/*
 * For one company profile and document code, says which e-mail template applies; a null
 * EmailTemplateId leaves the pair without one.
 */
namespace valdaRia.Domain.Core.Models
{
    public class EmailTemplateSetting
    {
        public int Id { get; set; }
        public string CompanyProfileId { get; set; }
        public string DocumentCode { get; set; }
        public int? EmailTemplateId { get; set; }
    }
}
