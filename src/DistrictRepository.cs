/*
 * Reads districts, always together with a provinceCode, so the same district code or name in two
 * provinces is never mixed up.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdaRia.Core.Data.Repository
{
    public class DistrictRepository : Repository<District>, IDistrictRepository
    {
        public DistrictRepository(ValdaRiaDbContext context)
            : base(context)
        { 
        }

        public Task<List<District>> GetDistricts(string provinceCode)
        {
            return DbSet.Where(w => w.ProvinceCode == provinceCode).ToListAsync();
        }

        public Task<District> GetDistrictByCode(string provinceCode, string districtCode)
        {
            // Returns null when the province has no district with this code.
            return DbSet.FirstOrDefaultAsync(f => f.ProvinceCode == provinceCode && f.DistrictCode == districtCode);
        }

        public Task<District> GetDistrictByName(string provinceCode, string districtName)
        {
            // Exact name match within the province; returns null when none matches.
            return DbSet.FirstOrDefaultAsync(f => f.ProvinceCode == provinceCode && f.DistrictName == districtName);
        }
    }
}
