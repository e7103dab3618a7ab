/*
 * Loads email template content, either by key or as the newest version for a display template,
 * language and active flag.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace valdaRia.Core.Data.Repository;

public class EmailTemplateContentRepository : Repository<EmailTemplateContent>, IEmailTemplateContentRepository
{
    public EmailTemplateContentRepository(ValdaRiaDbContext context) : base(context)
    {
    }

    /// <summary>
    /// FindAsync returns a tracked entity if one is already loaded, and null when no row has this
    /// key.
    /// </summary>
    public async Task<EmailTemplateContent> GetByIdAsync(int id)
    {
        return await DbSet.FindAsync(id);
    }

    /// <summary>
    /// Orders by Version, highest first. Passing isActive false returns the newest inactive
    /// version.
    /// </summary>
    public async Task<EmailTemplateContent> GetByDisplayTemplateIdAndLanguageCodeAsync(int displayTemplateId, string languageCode, bool isActive = true)
    {
        return await DbSet.AsNoTracking()
            .Where(x => x.DisplayTemplateId == displayTemplateId && x.LanguageCode == languageCode && x.IsActive == isActive)
            .OrderByDescending(x => x.Version)
            .FirstOrDefaultAsync();
    }
}
