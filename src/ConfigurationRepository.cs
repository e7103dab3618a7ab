/*
 * Reads Configuration rows by a ConfigType whose integer value is the row Id.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Domain.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace valdaRia.Core.Data.Repository;

public class ConfigurationRepository : Repository<Configuration>, IConfigurationRepository
{
    public ConfigurationRepository(ValdaRiaDbContext context) : base(context)
    {
    }

    public async Task<Configuration> GetById(ConfigType type)
    {
        var id = (int)type;
        // Only rows under ParentId 1000 match, while GetValueByIdAsync below has no such filter.
        return await this.DbSet.AsNoTracking().FirstOrDefaultAsync(w => w.Id == id && w.ParentId == 1000);
    }

    public async Task<string> GetValueByIdAsync(ConfigType configType)
    {
        var id = (int)configType;
        // Projects just the Value column and returns null when no row has that Id.
        return await this.DbSet
            .AsNoTracking()
            .Where(it => it.Id == id)
            .Select(it => it.Value)
            .FirstOrDefaultAsync();
    }
}
