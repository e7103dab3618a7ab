/*
 * Creates, updates and reads the CompanyStorageProvider row for a company, calling
 * SaveChangesAsync directly in each write.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace valdaRia.Core.Data.Repository;

public class CompanyStorageProviderRepository : ICompanyStorageProviderRepository
{
    protected readonly ValdaRiaDbContext DbContext;

    public CompanyStorageProviderRepository(ValdaRiaDbContext dbContext)
    {
        DbContext = dbContext;
    }

    public async Task<bool> CreateAsync(CompanyStorageProvider model, CancellationToken cancellationToken = default)
    {
        DbContext.Add(model);

        return await DbContext.SaveChangesAsync(cancellationToken) > 0;
    }
    public async Task<bool> UpdateAsync(CompanyStorageProvider model, CancellationToken cancellationToken = default)
    {
        // Matches on Id or on CompanyCode, so a model with an unknown Id still updates the row for
        // its company code. Only IsActive, Type and ConnectionString are copied, and false is
        // returned when nothing matches.
        var entity = await DbContext.CompanyStorageProviders.FirstOrDefaultAsync(c => c.Id == model.Id || c.CompanyCode == model.CompanyCode);
        if (entity != null)
        {
            entity.IsActive = model.IsActive;
            entity.Type = model.Type;
            entity.ConnectionString = model.ConnectionString;
            return await DbContext.SaveChangesAsync(cancellationToken) > 0;
        }
        return false;
    }
    public async Task<CompanyStorageProvider> GetByCompanyCodeAsync(string companyCode, CancellationToken cancellationToken)
    {
        // Untracked read that returns null when the company has no provider row.
        return await DbContext.CompanyStorageProviders.AsNoTracking().FirstOrDefaultAsync(c => c.CompanyCode == companyCode, cancellationToken);
    }
}
