/*
 * Reads languages through Entity Framework, exposing only those whose IsActice flag is set.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdaRia.Core.Data.Repository
{
    public class LanguageRepository : Repository<Language>, ILanguageRepository
    {
        public LanguageRepository(ValdaRiaDbContext context) : base(context)
        {
        }

        public async Task<List<Language>> GetAllLanguages()
        {
            // No AsNoTracking is applied, so the returned entities are tracked by the context.
            return await DbSet.Where(w => w.IsActice)
                .ToListAsync();
        }

        public async Task<Language> GetLanguageById(long id)
        {
            // An inactive language with a matching id yields null, the same as an unknown id.
            return await DbSet
                .Where(w => w.IsActice && w.LanguageId == id)
                .FirstOrDefaultAsync();
        }
    }
}
