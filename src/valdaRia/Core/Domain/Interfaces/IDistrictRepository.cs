/*
 * District lookups scoped to a province code: all districts of the province, or one by district
 * code or by name.
 */
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface IDistrictRepository : IRepository<District>
    {
        Task<List<District>> GetDistricts(string provinceCode);
        Task<District> GetDistrictByCode(string provinceCode, string districtCode);
        Task<District> GetDistrictByName(string provinceCode, string districtName);
    }
}
