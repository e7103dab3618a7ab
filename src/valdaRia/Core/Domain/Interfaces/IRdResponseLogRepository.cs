/*
 * Repository contract for RdResponseLog rows that adds nothing to the generic IRepository members.
 */
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface IRdResponseLogRepository : IRepository<RdResponseLog>
    {
    }
}
