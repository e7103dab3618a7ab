using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace valdaRia.Core.Data.Repository
{
    /// <summary>
    /// Read access to the province list.
    /// </summary>
    public class ProvinceRepository : Repository<Province>, IProvinceRepository
    {
        public ProvinceRepository(ValdaRiaDbContext context) : base(context)
        {

        }

        /// <summary>
        /// Function to get all available provinces
        /// </summary>
        /// <returns></returns>
        public Task<List<Province>> GetProvinces()
        {
            // Loads the whole table; these reads are tracked, unlike most lookups here.
            return DbSet.ToListAsync();
        }

        /// <summary>
        /// Function to get province by Code
        /// </summary>
        /// <returns></returns>
        public Task<Province> GetProvinceByCode(string provinceCode)
        {
            return DbSet.FirstOrDefaultAsync(f => f.ProvinceCode == provinceCode);
        }

        /// <summary>
        /// Function to get province by Name
        /// </summary>
        /// <returns></returns>
        public Task<Province> GetProvinceByName(string provinceName)
        {
            // Exact string match on the stored name; returns null when nothing matches.
            return DbSet.FirstOrDefaultAsync(f => f.ProvinceName == provinceName);
        }
    }
}
