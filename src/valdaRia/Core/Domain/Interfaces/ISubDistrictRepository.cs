/*
 * SubDistrict repository whose three lookups are each scoped by a district code: a full list, or a
 * single row found by code or by name.
 */
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface ISubDistrictRepository : IRepository<SubDistrict>
    {
        Task<List<SubDistrict>> GetSubDistricts(string districtCode);
        Task<SubDistrict> GetSubDistrictByCode(string districtCode, string subDistrictCode);
        Task<SubDistrict> GetSubDistrictByName(string districtCode, string subDistrictName);
    }
}
