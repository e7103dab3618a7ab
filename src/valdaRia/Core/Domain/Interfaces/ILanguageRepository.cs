/*
 * Lists languages, or reads one by its long id.
 */
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface ILanguageRepository : IRepository<Language>
    {
        Task<List<Language>> GetAllLanguages();
        Task<Language> GetLanguageById(long id);
    }
}
