/*
 * Reads master types by id or by parent id, and the string value for a DefaultConfig entry.
 */
using valdaRia.Domain.Core.Enums;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface IMasterTypeRepository
    {
        Task<string> GetValueByDefaultConfigAsync(DefaultConfig defaultConfig, CancellationToken cancellationToken);
        Task<MasterType> GetTypeById(int id, CancellationToken cancellationToken);
        Task<List<MasterType>> GetTypeByParentId(int parentId, CancellationToken cancellationToken);
    }
}
