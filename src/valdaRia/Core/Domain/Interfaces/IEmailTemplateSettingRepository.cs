/*
 * Reads e-mail template settings by company profile id, passed as a string, either all of them or
 * the one for a document code.
 */
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface IEmailTemplateSettingRepository : IRepository<EmailTemplateSetting>
    {
        Task<List<EmailTemplateSetting>> GetByCompanyProfileIdAsync(string companyProfileId);
        Task<EmailTemplateSetting?> GetByCompanyProfileIdAndDocumentCodeAsync(string companyProfileId, string documentCode);
    }
}
