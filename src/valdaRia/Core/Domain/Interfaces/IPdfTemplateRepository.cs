/*
 * Lists a company's PDF templates and reads a template's active content for a language;
 * companyCode is optional and the result nullable.
 */
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface IPdfTemplateRepository : IRepository<PdfTemplate>
    {
        Task<List<PdfTemplate>> GetByCompanyCodeAsync(string companyCode);
        Task<PdfTemplateContent?> GetActiveTemplateContentByTemplateIdAndLanguageAsync(int templateId, string languageCode, string? companyCode = null);
    }
}
