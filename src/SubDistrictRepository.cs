/*
 * Looks up sub-district rows of the context's set, always filtered by district code: every row of
 * one district, or the first row in it that matches a sub-district code or name. Matching is exact
 * equality in the query, and a lookup with no match yields null.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace valdaRia.Core.Data.Repository
{
    public class SubDistrictRepository : Repository<SubDistrict>, ISubDistrictRepository
    {
        public SubDistrictRepository(ValdaRiaDbContext context) : base(context)
        {
        }

        public Task<List<SubDistrict>> GetSubDistricts(string districtCode)
        {
            // An unknown district code gives an empty list, not null.
            return DbSet.Where(w => w.DistrictCode == districtCode).ToListAsync();
        }

        public Task<SubDistrict> GetSubDistrictByCode(string districtCode, string subDistrictCode)
        {
            return DbSet.FirstOrDefaultAsync(f => f.DistrictCode == districtCode
                && f.SubDistrictCode == subDistrictCode);
        }

        public Task<SubDistrict> GetSubDistrictByName(string districtCode, string subDistrictName)
        {
            return DbSet.FirstOrDefaultAsync(f => f.DistrictCode == districtCode
                && f.SubDistrictName == subDistrictName);
        }
    }
}
