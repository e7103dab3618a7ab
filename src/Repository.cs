/*
 * Fixes the generic repository base to ValdaRiaDbContext, so repositories name only their entity.
 */
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Data.Repository;

public class Repository<TEntity>(ValdaRiaDbContext context) : Repository<ValdaRiaDbContext, TEntity>(context)
        where TEntity : class
{

}
