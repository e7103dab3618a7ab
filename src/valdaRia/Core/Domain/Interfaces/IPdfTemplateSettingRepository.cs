/*
 * Reads PDF template settings by company profile id, passed as a string, or the single setting for
 * a document code under a profile id or a company code; the single lookups are nullable.
 */
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface IPdfTemplateSettingRepository : IRepository<PdfTemplateSetting>
    {
        Task<List<PdfTemplateSetting>> GetByCompanyProfileIdAsync(string companyProfileId);
        Task<PdfTemplateSetting?> GetByCompanyProfileIdAndDocumentCodeAsync(string companyProfileId, string documentCode);
        Task<PdfTemplateSetting?> GetByCompanyCodeAndDocumentCodeAsync(string companyCode, string documentCode);
    }
}
