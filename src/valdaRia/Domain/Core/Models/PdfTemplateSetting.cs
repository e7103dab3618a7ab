/*
 * For one company profile, company and document code, says which PDF template applies; a null
 * PdfTemplateId leaves none set.
 */
namespace valdaRia.Domain.Core.Models
{
    public class PdfTemplateSetting
    {
        public int Id { get; set; }
        public string CompanyProfileId { get; set; }
        public string CompanyCode { get; set; }
        public string DocumentCode { get; set; }
        public int? PdfTemplateId { get; set; }
    }
}
