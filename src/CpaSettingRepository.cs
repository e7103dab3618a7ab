/*
 * Gives CpaSetting entities the generic Repository operations, adding no members of its own.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Data.Repository;

public class CpaSettingRepository : Repository<CpaSetting>, ICpaSettingRepository
{
    public CpaSettingRepository(ValdaRiaDbContext context) : base(context)
    {
    }
}
