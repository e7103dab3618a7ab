/*
 * Reads and writes template token rows through the context's set: lookups by token, product code,
 * template number or company code, a count, activation changes and inserts. Single-row lookups
 * return null or an empty string when nothing matches. Writes stamp the current time from
 * ZonedDateTimeHelper.Now and the given user, then save at once.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;
using Microsoft.EntityFrameworkCore;
using ZonedDateTime;

namespace valdaRia.Core.Data.Repository
{
    public class TemplateTokenRepository : Repository<TemplateToken>, ITemplateTokenRepository
    {
        public TemplateTokenRepository(ValdaRiaDbContext context) : base(context)
        {
        }

        public async Task<TemplateToken> GetByToken(string token)
        {
            // AsNoTracking returns a detached row, so edits to it are not saved by a later
            // SaveChangesAsync.
            return await DbSet.AsNoTracking()
                .FirstOrDefaultAsync(w => w.Token == token);
        }

        public Task<TemplateToken> GetTokenByKey(string productCode,string templateNo)
        {
            // A null or empty template number widens the match to any row of the product, with no
            // order given.
            if(string.IsNullOrEmpty(templateNo))
            {
                return DbSet.FirstOrDefaultAsync(w => w.ProductCode == productCode);
            }    
            return DbSet.FirstOrDefaultAsync(w => w.ProductCode == productCode && w.TemplateNo == templateNo);
        }
        public Task<int> CountTemplateToken()
        {
            return DbSet.CountAsync();
        }

        public async Task<bool> UpdateTemplateTokenInActive(string token, string user)
        {
            var rs = await DbSet.FirstOrDefaultAsync(w => w.Token == token);
            var now = ZonedDateTimeHelper.Now;
            if (rs != null)
            {
                // Flips the flag; a null flag stays null, since ! on a bool? gives null for null.
                rs.IsActive = !rs.IsActive;
                rs.DateModified = now;
                rs.ModifiedBy = user;
                Db.Update(rs);
            }

            // With no row for the token nothing changes, so this returns false.
            return await Db.SaveChangesAsync() > 0;
        }

        public async Task<bool> UpdateTemplateTokenInActiveByCompanyCode(string companyCode, string user, bool? isActive)
        {
            var rs = await DbSet.Where(w => w.CompanyCode == companyCode)
                .ToListAsync();
            var now = ZonedDateTimeHelper.Now;
            if (rs != null)
            {
                foreach (var item in rs)
                {
                    // Sets every row of the company to the given value, which may be null; a
                    // company with no rows saves nothing and returns false.
                    item.IsActive = isActive;
                    item.DateModified = now;
                    item.ModifiedBy = user;
                }
                Db.UpdateRange(rs);
            }

            return await Db.SaveChangesAsync() > 0;
        }

        public async Task<string> GetCompanyCodeByTokenAsync(string templateToken)
        {
            var template = await DbSet.AsNoTracking().FirstOrDefaultAsync(w => w.Token == templateToken);
            return template == null ? string.Empty : template.CompanyCode;
        }

        public async Task<string> GetFirstTokenByCompanyCodeAsync(string companyCode)
        {
            // Only rows whose flag is true count; null or false is skipped.
            var template = await DbSet.FirstOrDefaultAsync(w => w.CompanyCode == companyCode && w.IsActive == true);
            return template == null ? string.Empty : template.Token;
        }

        public async Task<TemplateToken> GetByProductCode(string productCode)
        {
            return await DbSet.FirstOrDefaultAsync(w => w.ProductCode == productCode);
        }

        /// <summary>
        /// One token per product code: a product with several templates keeps its first token.
        /// </summary>
        public async Task<Dictionary<string, TemplateToken>> GetByProductCodes(List<string> productCode)
        {
            // Ordering by Id makes the kept token the lowest Id per product; grouping runs in
            // memory after loading, and codes with no row are absent from the dictionary.
            return (await DbSet
                .Where(w => productCode.ToHashSet().Contains(w.ProductCode)).OrderBy(w => w.Id).ToListAsync())
                .GroupBy(w => w.ProductCode).ToDictionary(g => g.Key, g => g.First());
        }

        public async Task<TemplateToken> AddTemplateToken(TemplateToken templateToken, string user)
        {
            var now = ZonedDateTimeHelper.Now;
            templateToken.DateCreated = now;
            templateToken.CreatedBy = user;
            // New tokens start active whatever the caller set.
            templateToken.IsActive = true;
            DbSet.Add(templateToken);
            await Db.SaveChangesAsync();

            return templateToken;
        }
    }
}
