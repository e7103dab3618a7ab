/*
 * Lists provinces, or reads one by province code or by province name.
 */
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface IProvinceRepository : IRepository<Province>
    {
        Task<List<Province>> GetProvinces();
        Task<Province> GetProvinceByCode(string provinceCode);
        Task<Province> GetProvinceByName(string provinceName);
    }
}
