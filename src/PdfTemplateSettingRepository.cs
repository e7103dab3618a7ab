/*
 * Looks up PDF template settings by company profile id, by profile id and document code, or by
 * company code and document code, all read without change tracking.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace valdaRia.Core.Data.Repository
{
    public class PdfTemplateSettingRepository : Repository<PdfTemplateSetting>, IPdfTemplateSettingRepository
    {
        public PdfTemplateSettingRepository(ValdaRiaDbContext context)
            : base(context)
        {
        }

        public async Task<List<PdfTemplateSetting>> GetByCompanyProfileIdAsync(string companyProfileId)
        {
            return await DbSet
                .AsNoTracking()
                .Where(x => x.CompanyProfileId == companyProfileId)
                .ToListAsync();
        }

        /// <summary>
        /// Returns null when nothing matches. With several matches, one is returned with no defined
        /// order.
        /// </summary>
        public async Task<PdfTemplateSetting?> GetByCompanyProfileIdAndDocumentCodeAsync(string companyProfileId, string documentCode)
        {
            return await DbSet
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.CompanyProfileId == companyProfileId && x.DocumentCode == documentCode);
        }

        /// <summary>
        /// Matches on CompanyCode rather than CompanyProfileId, with the same null and
        /// single-result behaviour as the lookup above.
        /// </summary>
        public async Task<PdfTemplateSetting?> GetByCompanyCodeAndDocumentCodeAsync(string companyCode, string documentCode)
        {
            return await DbSet
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.CompanyCode == companyCode && x.DocumentCode == documentCode);
        }
    }
}
