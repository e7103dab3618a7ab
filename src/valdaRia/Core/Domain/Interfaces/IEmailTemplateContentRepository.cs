/*
 * Reads e-mail template content by id, or by display template id and language code; isActive is
 * true for the second lookup unless given.
 */
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface IEmailTemplateContentRepository : IRepository<EmailTemplateContent>
    {
        Task<EmailTemplateContent> GetByIdAsync(int id);
        Task<EmailTemplateContent> GetByDisplayTemplateIdAndLanguageCodeAsync(int displayTemplateId, string languageCode, bool isActive = true);
    }
}
