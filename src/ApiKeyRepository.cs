/*
 * Reads and writes API key rows through the injected EF Core context. Callers can count or list a
 * company's active keys, add a key, look one up by its stored hash and deactivate one by primary
 * key. Each write calls SaveChangesAsync itself, so it is saved as soon as the method runs.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdaRia.Core.Data.Repository
{
    public class ApiKeyRepository : IApiKeyRepository
    {
        private readonly ValdaRiaDbContext _context;

        public ApiKeyRepository(ValdaRiaDbContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Counts only active keys for the company code, and yields 0 when none match.
        /// </summary>
        public Task<int> IsApiKeyCountByCompanyCode(string companyCode)
        {
            return _context.ApiKeys.Where(x => x.CompanyCode == companyCode && x.IsActive == true).CountAsync();
        }

        public Task<int> CreateApiKey(ApiKey apiKey)
        {
            _context.ApiKeys.Add(apiKey);
            return _context.SaveChangesAsync();
        }

        /// <summary>
        /// Matches on HashedKey alone, so an inactive key is still returned. The result is null
        /// when no row matches.
        /// </summary>
        public Task<ApiKey> GetApiKeyByTokenAsync(string token)
        {
            return _context.ApiKeys.FirstOrDefaultAsync(k => k.HashedKey == token);
        }

        /// <summary>
        /// Unlike the lookup above, this also requires IsActive, so a deactivated key yields false.
        /// </summary>
        public Task<bool> IsApiKeyExistsAsync(string token)
        {
            return _context.ApiKeys.AnyAsync(k => k.HashedKey == token && k.IsActive == true);
        }

        public Task<List<ApiKey>> GetAllActiveKeyByCompanyCode(string companyCode)
        {
            return _context.ApiKeys.Where(x => x.CompanyCode == companyCode && x.IsActive == true).ToListAsync();
        }

        /// <summary>
        /// Find looks at tracked entities first and then queries synchronously by primary key. A
        /// missing id returns 0 without saving. Otherwise the result is the SaveChangesAsync row
        /// count, for example 1.
        /// </summary>
        public Task<int> InActiveApiKey(int apiKey)
        {
            var data = _context.ApiKeys.Find(apiKey);

            if (data != null)
            {
                data.IsActive = false;
                _context.ApiKeys.Update(data);
                return _context.SaveChangesAsync();
            }
            return Task.FromResult(0);
        }
    }
}
