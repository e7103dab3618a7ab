/*
 * E-mail template reads: all of them, by company, by template id or display template id with a
 * company code, and per-company counts.
 */
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface IEmailTemplateRepository : IRepository<EmailTemplate>
    {
        Task<List<EmailTemplate>> GetAllAsync();
        Task<List<EmailTemplate>> GetByCompanyCodeAsync(string companyCode);
        Task<EmailTemplate?> GetByTemplateIdAsync(int templateId);
        Task<EmailTemplate?> GetByTemplateIdAndCompanyCodeAsync(int templateId, string companyCode);
        Task<EmailTemplate?> GetByDisplayTemplateIdAndCompanyCodeAsync(int displayTemplateId, string companyCode);
        /// <summary>
        /// Takes the same arguments and returns the same type as the lookup above; only the name
        /// tells them apart.
        /// </summary>
        Task<EmailTemplate?> GetByDisplayTemplateIdAndCompanyCodeForUpdateAsync(int displayTemplateId, string companyCode);
        Task<EmailTemplateCountData> GetTemplateCountByCompanyCodeAsync(string companyCode);
    }
}
