/*
 * Looks up RdProfile rows untracked and returns the first match or null. FindByCompanyCodeAsync
 * matches its argument against CompanyTaxId, not a company code. With several matches, the row
 * returned is not fixed, since neither query orders its results.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace valdaRia.Core.Data.Repository;

/// <inheritdoc />
public class RdProfileRepository : Repository<RdProfile>, IRdProfileRepository
{
    /// <param name="context">The <see cref="ValdaRiaDbContext" /></param>
    public RdProfileRepository(ValdaRiaDbContext context) : base(context)
    {
    }

    /// <inheritdoc />
    public Task<RdProfile> FindByCompanyCodeAsync(string companyTaxId)
    {
        return DbSet.AsNoTracking()
            .Where(it => it.CompanyTaxId == companyTaxId)
            .FirstOrDefaultAsync();
    }

    /// <inheritdoc />
    public Task<RdProfile> FindByProfileCodeAsync(string profileCode)
    {
        return DbSet.AsNoTracking()
            .Where(it => it.ProfileCode == profileCode)
            .FirstOrDefaultAsync();
    }
}
