/*
 * Reads Configuration rows, whose Id is a ConfigType value, either as the whole row or as just its
 * string value.
 */
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Domain.Core.Interfaces;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface IConfigurationRepository : IRepository<valdaRia.Core.Data.Repository.Configuration>
    {
        Task<valdaRia.Core.Data.Repository.Configuration> GetById(ConfigType type);
        Task<string> GetValueByIdAsync(ConfigType configType);
    }
}
