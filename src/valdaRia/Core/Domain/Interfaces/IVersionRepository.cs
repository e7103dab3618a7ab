/*
 * Reads a nullable Version and updates it from a version number string.
 */
namespace valdaRia.Core.Domain.Interfaces
{
    public interface IVersionRepository
    {
        Task<valdaRia.Domain.Core.Models.Version?> GetVersion();
        Task<valdaRia.Domain.Core.Models.Version?> UpdateVersion(string versionNumber);
    }
}
