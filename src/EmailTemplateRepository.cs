using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace valdaRia.Core.Data.Repository;

/// <summary>
/// Provides data access methods for <see cref="EmailTemplate"/> entities, including query, count, and template content resolution operations.
/// </summary>
public class EmailTemplateRepository : Repository<EmailTemplate>, IEmailTemplateRepository
{
    /// <summary>
    /// Initializes a new instance of the <see cref="EmailTemplateRepository"/> class.
    /// </summary>
    /// <param name="context">The database context.</param>
    public EmailTemplateRepository(ValdaRiaDbContext context) : base(context)
    {
        // Empty constructor
    }

    /// <summary>
    /// Gets all email templates asynchronously.
    /// </summary>
    /// <returns>A task that represents the asynchronous operation containing a list of all email templates.</returns>
    public async Task<List<EmailTemplate>> GetAllAsync()
    {
        return await DbSet.AsNoTracking()
            .OrderBy(x => x.TemplateName)
            .ToListAsync();
    }

    /// <summary>
    /// Gets email templates for a given company code. For each template, keeps the latest active content version
    /// per Display Template and language, and returns the most recently created template per Display Template.
    /// </summary>
    /// <param name="companyCode">The company code.</param>
    /// <returns>A task containing a list of email templates for the specified company with resolved latest version content.</returns>
    public async Task<List<EmailTemplate>> GetByCompanyCodeAsync(string companyCode)
    {
        // Contents are loaded whole and filtered in memory, because the per-group "latest version"
        // pick below is done with LINQ to Objects after materialization.
        var templatesWithContents = await DbSet
            .AsNoTracking()
            .Include(x => x.EmailTemplateContents)
            .Where(x => x.CompanyCode == companyCode)
            .ToListAsync();

        // Keep only the latest active version per Display Template and language.
        var templates = templatesWithContents
            .Select(template => new EmailTemplate
            {
                EmailTemplateId = template.EmailTemplateId,
                CompanyCode = template.CompanyCode,
                TemplateName = template.TemplateName,
                IsActive = template.IsActive,
                IsDefault = template.IsDefault,
                DateCreated = template.DateCreated,
                CreatedByUserId = template.CreatedByUserId,
                DateModified = template.DateModified,
                ModifiedByUserId = template.ModifiedByUserId,
                EmailTemplateContents = template.EmailTemplateContents?
                    .Where(c => c.IsActive)
                    .GroupBy(c => new { c.DisplayTemplateId, c.LanguageCode })
                    .Select(g => g.OrderByDescending(c => c.Version).First())
                    .ToList() ?? [],
            })
            .ToList();

        // Grouping is by the first remaining content's DisplayTemplateId, so a template is only
        // compared against others whose first active content shares that id. Templates with no
        // content, or whose first content has a null or zero id, drop out. For example, two
        // templates whose first content has id 5, created on different days, collapse into the
        // newer one.
        return templates
            .Where(t => t.EmailTemplateContents.Any(c => c.DisplayTemplateId > 0))
            .GroupBy(t => t.EmailTemplateContents.FirstOrDefault()?.DisplayTemplateId)
            .Where(g => g.Key != null && g.Key > 0)
            .Select(g => g.OrderByDescending(t => t.DateCreated).First())
            .OrderBy(x => x.TemplateName)
            .ToList();
    }

    /// <summary>
    /// Gets an email template by its identifier asynchronously.
    /// </summary>
    /// <param name="templateId">The email template identifier.</param>
    /// <returns>A task that represents the asynchronous operation containing the email template or null if not found.</returns>
    public async Task<EmailTemplate?> GetByTemplateIdAsync(int templateId)
    {
        return await DbSet.AsNoTracking()
            .FirstOrDefaultAsync(x => x.EmailTemplateId == templateId);
    }

    /// <summary>
    /// Gets an email template by its identifier and company code asynchronously.
    /// </summary>
    /// <param name="templateId">The email template identifier.</param>
    /// <param name="companyCode">The company code.</param>
    /// <returns>A task that represents the asynchronous operation containing the email template or null if not found.</returns>
    public async Task<EmailTemplate?> GetByTemplateIdAndCompanyCodeAsync(int templateId, string companyCode)
    {
        // The OrderBy has no effect on which row is returned, because every row it matches has the
        // same CompanyCode. The id condition already narrows the result to at most one template.
        return await DbSet.AsNoTracking()
            .Where(x => x.EmailTemplateId == templateId && x.CompanyCode == companyCode)
            .OrderBy(x => x.CompanyCode)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Gets an email template by its display template identifier and company code asynchronously.
    /// The returned email template contains the latest active version of each language content for the specified display template.
    /// </summary>
    /// <param name="displayTemplateId">The display template identifier.</param>
    /// <param name="companyCode">The company code.</param>
    /// <returns>A task that represents the asynchronous operation containing the email template or null if not found.</returns>
    public async Task<EmailTemplate?> GetByDisplayTemplateIdAndCompanyCodeAsync(int displayTemplateId, string companyCode)
    {
        // The filtered Include loads only the active contents of the requested display template,
        // and the Any condition skips templates that have none. When several templates of the
        // company qualify, the most recently created one wins, as in GetByCompanyCodeAsync.
        var emailTemplate = await DbSet.AsNoTracking()
            .Include(x => x.EmailTemplateContents.Where(c => c.IsActive && c.DisplayTemplateId == displayTemplateId))
            .Where(x => x.CompanyCode == companyCode && x.EmailTemplateContents.Any(c => c.DisplayTemplateId == displayTemplateId && c.IsActive))
            .OrderByDescending(x => x.DateCreated)
            .FirstOrDefaultAsync();

        // Replace EmailTemplateContents with latest version per LanguageCode
        if (emailTemplate is not null)
        {
            // The newest Version wins per LanguageCode. If two active rows share a language and a
            // version, which one is kept depends on the order they were loaded in.
            emailTemplate.EmailTemplateContents = emailTemplate.EmailTemplateContents?
                .GroupBy(c => c.LanguageCode)
                .Select(g => g.OrderByDescending(c => c.Version).First())
                .ToList() ?? [];
        }

        return emailTemplate;
    }

    /// <summary>
    /// Gets an email template by its display template identifier and company code asynchronously.
    /// The returned email template contains all language versions available for the specified display template.
    /// </summary>
    /// <param name="displayTemplateId">The display template identifier.</param>
    /// <param name="companyCode">The company code.</param>
    /// <returns>A task that represents the asynchronous operation containing the email template or null if not found.</returns>
    public async Task<EmailTemplate?> GetByDisplayTemplateIdAndCompanyCodeForUpdateAsync(int displayTemplateId, string companyCode)
    {
        // The query is tracked and does not filter on IsActive, so the caller can change any
        // version of the contents and then save. The most recently created template wins, as in
        // GetByDisplayTemplateIdAndCompanyCodeAsync.
        var emailTemplate = await DbSet.Include(x => x.EmailTemplateContents.Where(c => c.DisplayTemplateId == displayTemplateId))
            .Where(x => x.CompanyCode == companyCode && x.EmailTemplateContents.Any(c => c.DisplayTemplateId == displayTemplateId))
            .OrderByDescending(x => x.DateCreated)
            .FirstOrDefaultAsync();

        // Keep only the contents of the requested display template
        if (emailTemplate is not null)
        {
            // This repeats the filter from the filtered Include so that the result holds only the
            // requested display template's contents, even if the context already tracks other
            // contents of this template. Those are detached first, so leaving them out of the
            // tracked collection does not mark them as removed on the next save.
            foreach (var other in emailTemplate.EmailTemplateContents?.Where(c => c.DisplayTemplateId != displayTemplateId).ToList() ?? [])
            {
                Db.Entry(other).State = EntityState.Detached;
            }

            emailTemplate.EmailTemplateContents = emailTemplate.EmailTemplateContents?
                .Where(c => c.DisplayTemplateId == displayTemplateId)
                .ToList() ?? [];
        }

        return emailTemplate;
    }

    /// <summary>
    /// Counts the total number of email templates and total number of active email templates for a specific company.
    /// </summary>
    /// <param name="companyCode">Company code.</param>
    /// <returns>A task containing total count and active count.</returns>
    public async Task<EmailTemplateCountData> GetTemplateCountByCompanyCodeAsync(string companyCode)
    {
        // Two separate queries give two counts that are not taken together, so a concurrent insert
        // or update may fall between them.
        var totalCount = await DbSet.AsNoTracking()
            .Where(x => x.CompanyCode == companyCode)
            .CountAsync();

        var activeCount = await DbSet.AsNoTracking()
            .Where(x => x.CompanyCode == companyCode && x.IsActive)
            .CountAsync();

        return new EmailTemplateCountData
        {
            TotalTemplate = totalCount,
            ActiveTemplate = activeCount
        };
    }
}
