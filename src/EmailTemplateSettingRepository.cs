using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace valdaRia.Core.Data.Repository;

/// <summary>
/// Provides data access methods for <see cref="EmailTemplateSetting"/> entities, including query and configuration operations.
/// </summary>
public class EmailTemplateSettingRepository : Repository<EmailTemplateSetting>, IEmailTemplateSettingRepository
{
    /// <summary>
    /// Initializes a new instance of the <see cref="EmailTemplateSettingRepository"/> class.
    /// </summary>
    /// <param name="context">The database context.</param>
    public EmailTemplateSettingRepository(ValdaRiaDbContext context) : base(context)
    {
        // Empty constructor
    }

    /// <summary>
    /// Gets all email template settings for a given company profile asynchronously.
    /// </summary>
    /// <param name="companyProfileId">The company profile identifier.</param>
    /// <returns>A task that represents the asynchronous operation containing a list of email template settings.</returns>
    public async Task<List<EmailTemplateSetting>> GetByCompanyProfileIdAsync(string companyProfileId)
    {
        // The list is sorted by DocumentCode so callers get a stable order. An unknown profile
        // gives an empty list, not null.
        return await DbSet.AsNoTracking()
            .Where(x => x.CompanyProfileId == companyProfileId)
            .OrderBy(x => x.DocumentCode)
            .ToListAsync();
    }

    /// <summary>
    /// Gets an email template setting by company profile identifier and document code asynchronously.
    /// </summary>
    /// <param name="companyProfileId">The company profile identifier.</param>
    /// <param name="documentCode">The document code.</param>
    /// <returns>A task that represents the asynchronous operation containing the email template setting or null if not found.</returns>
    public async Task<EmailTemplateSetting?> GetByCompanyProfileIdAndDocumentCodeAsync(string companyProfileId, string documentCode)
    {
        // FirstOrDefault returns null when there is no match. If more than one row shares the
        // profile and code, an arbitrary one is returned.
        return await DbSet.AsNoTracking()
            .FirstOrDefaultAsync(x => x.CompanyProfileId == companyProfileId && x.DocumentCode == documentCode);
    }
}
