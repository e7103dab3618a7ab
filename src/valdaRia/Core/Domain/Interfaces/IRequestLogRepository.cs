/*
 * Generic RequestLog repository plus single-row lookups by e-tax number and by long id.
 */
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface IRequestLogRepository : IRepository<RequestLog>
    {
        Task<RequestLog> GetLogByEtaxNo(string etaxNo);
        Task<RequestLog> GetLogByIdAsync(long id);
    }
}
