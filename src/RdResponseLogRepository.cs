using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Data.Repository;

/// <inheritdoc />
public class RdResponseLogRepository : Repository<RdResponseLog>, IRdResponseLogRepository
{
    /// <param name="context">The <see cref="ValdaRiaDbContext" /></param>
    public RdResponseLogRepository(ValdaRiaDbContext context) : base(context)
    {
    }
}
