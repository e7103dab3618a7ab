/*
 * Status repository that also lists the rows of one StatusType family.
 */
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface IStatusRepository : IRepository<Status>
    {
        Task<List<Status>> GetByType(StatusType statusType);
    }
}
