/*
 * Reads PDF templates with their contents. The company listing loads untracked templates, rebuilds
 * each one with only its newest active content per display template and language, then keeps one
 * template per display template id. The single-content lookup falls back from the requested
 * language to "th" and then to any language.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace valdaRia.Core.Data.Repository
{
    public class PdfTemplateRepository : Repository<PdfTemplate>, IPdfTemplateRepository
    {
        public PdfTemplateRepository(ValdaRiaDbContext context)
            : base(context)
        {
        }

        public async Task<List<PdfTemplate>> GetByCompanyCodeAsync(string companyCode)
        {
            // ดึง Template ทั้งหมดพร้อม Contents
            var templates = await DbSet
                .AsNoTracking()
                .Include(x => x.PdfTemplateContents)
                .Where(x => x.CompanyCode == companyCode)
                .ToListAsync();

            // ดึงเฉพาะ Content ที่ active และเป็นเวอร์ชันล่าสุด (ตาม DisplayTemplateId + LanguageCode)
            var filteredTemplates = FilterTemplatesWithLatestActiveContents(templates);

            // กรอง Template Unique โดย DisplayTemplateId
            return GetUniqueTemplatesByDisplayTemplateId(filteredTemplates);
        }

        /// <summary>
        /// Builds new PdfTemplate objects instead of changing the loaded ones. It copies the scalar
        /// fields and replaces the contents with the filtered list.
        /// </summary>
        private List<PdfTemplate> FilterTemplatesWithLatestActiveContents(List<PdfTemplate> templates)
        {
            return templates.Select(template => new PdfTemplate
            {
                PdfTemplateId = template.PdfTemplateId,
                CompanyCode = template.CompanyCode,
                TemplateName = template.TemplateName,
                IsActive = template.IsActive,
                IsDefault = template.IsDefault,
                DateCreated = template.DateCreated,
                CreatedByUserId = template.CreatedByUserId,
                DateModified = template.DateModified,
                ModifiedByUserId = template.ModifiedByUserId,
                PdfTemplateContents = GetLatestActiveContents(template.PdfTemplateContents)
            }).ToList();
        }

        private List<PdfTemplateContent> GetLatestActiveContents(ICollection<PdfTemplateContent> contents)
        {
            // A null collection yields an empty list, so later steps can still call Any. Example:
            // for display template 5 in "th", active versions 1 and 2 plus an inactive version 3
            // leave only version 2.
            return contents?
                .Where(c => c.IsActive)
                .GroupBy(c => new { c.DisplayTemplateId, c.LanguageCode }) // group by DisplayTemplateId + LanguageCode
                .Select(g => g.OrderByDescending(c => c.Version).First()) // เอาเวอร์ชันล่าสุด
                .ToList() ?? new List<PdfTemplateContent>();
        }

        private List<PdfTemplate> GetUniqueTemplatesByDisplayTemplateId(List<PdfTemplate> templates)
        {
            return templates
                .Where(t => t.PdfTemplateContents.Any(c => c.DisplayTemplateId > 0)) // เฉพาะ Template ที่มี Content
                .GroupBy(t => t.PdfTemplateContents.FirstOrDefault()?.DisplayTemplateId) // group by DisplayTemplateId
                .Where(g => g.Key.HasValue && g.Key.Value > 0)
                .Select(g => g.OrderByDescending(t => t.DateCreated).First()) // เอา Template ล่าสุด
                .OrderBy(x => x.TemplateName)
                .ToList();
        }            

        public async Task<PdfTemplateContent?> GetActiveTemplateContentByTemplateIdAndLanguageAsync(int templateId, string languageCode, string? companyCode = null)
        {
            // The database filter needs an active content with the wanted id, but the Include
            // loads every content of the matching template, so the conditions are applied again in
            // memory below.
            var query = DbSet
                .AsNoTracking()
                .Include(x => x.PdfTemplateContents)
                .Where(x => x.PdfTemplateContents.Any(c => c.DisplayTemplateId == templateId && c.IsActive));
            
            // A null or empty company code searches across all companies.
            if (!string.IsNullOrEmpty(companyCode))
            {
                query = query.Where(x => x.CompanyCode == companyCode);
            }
            
            // No ordering is applied, so when several templates match, the database decides which
            // one is taken.
            var template = await query.FirstOrDefaultAsync();
            // Each fallback takes the highest Version. The result is null only when no template
            // matched, because the query guarantees an active content with this id.
            return template?.PdfTemplateContents
                       .Where(c => c.DisplayTemplateId == templateId && c.IsActive && c.LanguageCode == languageCode)
                       .OrderByDescending(c => c.Version)
                       .FirstOrDefault()
                   ?? template?.PdfTemplateContents
                       .Where(c => c.DisplayTemplateId == templateId && c.IsActive && c.LanguageCode == "th")
                       .OrderByDescending(c => c.Version)
                       .FirstOrDefault()
                   ?? template?.PdfTemplateContents
                       .Where(c => c.DisplayTemplateId == templateId && c.IsActive)
                       .OrderByDescending(c => c.Version)
                       .FirstOrDefault();
        }
        
    }
}
