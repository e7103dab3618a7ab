/*
 * Reads the address reference tables (provinces, districts, subdistricts and postal codes) through
 * the injected DbContext, always with AsNoTracking, so the returned entities are not tracked by
 * the context. The GetAll methods take an optional keyword that, when non-empty, keeps the rows
 * whose parent code or name (or postcode) contains it. The ByCode methods return one row or null,
 * and the List methods return every row whose code is in the given list. Only the postcode lookup
 * also loads the parent chain up to the province.
 */
using valdaRia.Core.Domain.Interfaces.V2;
using valdaRia.Domain.Core.Models;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace valdaRia.Core.Data.Repository.V2
{
    public class AddressV2Repository : IAddressV2Repository
    {
        private readonly ValdaRiaDbContext _dbContext;

        public AddressV2Repository(ValdaRiaDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public Task<List<District>> GetAllDistrictAsync(string keyword, CancellationToken cancellationToken)
        {
            var query = _dbContext.Districts.AsNoTracking();
            // A null or empty keyword returns the whole table; a keyword of only spaces is not
            // empty, so it still filters.
            if (!string.IsNullOrEmpty(keyword))
            {
                // The keyword is matched anywhere in either column, e.g. "10" keeps a district
                // whose province code contains "10" even when its name does not.
                query = query.Where(c => c.ProvinceCode.Contains(keyword) || c.DistrictName.Contains(keyword));
            }
            return query.ToListAsync(cancellationToken);
        }

        public Task<List<Province>> GetAllProvincesAsync(CancellationToken cancellationToken)
        {
            return _dbContext.Provinces.AsNoTracking().ToListAsync(cancellationToken);
        }

        public Task<List<SubDistrict>> GetAllSubDistrictAsync(string keyword, CancellationToken cancellationToken)
        {
            var query = _dbContext.SubDistricts.AsNoTracking();
            if (!string.IsNullOrEmpty(keyword))
            {
                // Unlike the district search, this one also checks the English name.
                query = query.Where(c => c.DistrictCode.Contains(keyword) || c.SubDistrictName.Contains(keyword) || c.SubDistrictNameEn.Contains(keyword));
            }
            return query.ToListAsync(cancellationToken);
        }

        public Task<List<Post>> GetAllZipCodesAsync(string keyword, CancellationToken cancellationToken)
        {
            var query = _dbContext.Posts.AsNoTracking();
            if (!string.IsNullOrEmpty(keyword))
            {
                // One keyword can match either a subdistrict code or part of a postcode.
                query = query.Where(c => c.SubDistrictCode.Contains(keyword) || c.PostCode.Contains(keyword));
            }
            return query.ToListAsync(cancellationToken);
        }

        public Task<District> GetDistrictByCodeAsync(string code, CancellationToken cancellationToken)
        {
            // Gives null when no district has this code.
            return _dbContext.Districts.AsNoTracking().FirstOrDefaultAsync(c => c.DistrictCode == code, cancellationToken);
        }

        public Task<Province> GetProvinceByCodeAsync(string code, CancellationToken cancellationToken)
        {
            return _dbContext.Provinces.AsNoTracking().FirstOrDefaultAsync(c => c.ProvinceCode == code, cancellationToken);
        }

        public Task<SubDistrict> GetSubDistrictByCodeAsync(string code, CancellationToken cancellationToken)
        {
            return _dbContext.SubDistricts.AsNoTracking().FirstOrDefaultAsync(c => c.SubDistrictCode == code, cancellationToken);
        }

        public Task<Post> GetZipCodeByCodeAsync(string code, CancellationToken cancellationToken)
        {
            // The three Include calls load the subdistrict, its district and that district's
            // province, so a caller can build a whole address from one postcode. The match is on
            // PostCode, not on a key.
            return _dbContext.Posts.AsNoTracking().Include(c => c.SubDistrictCodeNavigation).Include(c => c.SubDistrictCodeNavigation.DistrictCodeNavigation).Include(c => c.SubDistrictCodeNavigation.DistrictCodeNavigation.ProvinceCodeNavigation).FirstOrDefaultAsync(c => c.PostCode == code, cancellationToken);
        }

        public Task<List<District>> GetDistrictsListByCodeAsync(List<string> codes, CancellationToken cancellationToken)
        {
            // Contains on the list becomes an IN filter over the given codes, so an empty list
            // gives an empty result and a repeated code does not repeat rows.
            return _dbContext.Districts.AsNoTracking().Where(c => codes.Contains(c.DistrictCode)).ToListAsync(cancellationToken);
        }

        public Task<List<Province>> GetProvincesListByCodeAsync(List<string> codes, CancellationToken cancellationToken)
        {
            return _dbContext.Provinces.AsNoTracking().Where(c => codes.Contains(c.ProvinceCode)).ToListAsync(cancellationToken);
        }

        public Task<List<SubDistrict>> GetSubDistrictsListByCodeAsync(List<string> codes, CancellationToken cancellationToken)
        {
            return _dbContext.SubDistricts.AsNoTracking().Where(c => codes.Contains(c.SubDistrictCode)).ToListAsync(cancellationToken);
        }
    }
}
