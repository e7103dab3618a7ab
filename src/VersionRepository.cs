/*
 * Reads and overwrites the newest row of the Versions table, chosen by DateCreated. Both methods
 * return null when the table is empty.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace valdaRia.Core.Data.Repository
{
    public class VersionRepository : IVersionRepository
    {
        private readonly ValdaRiaDbContext _dbContext;

        public VersionRepository(ValdaRiaDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<valdaRia.Domain.Core.Models.Version?> GetVersion()
        {
            var currentVersion = await _dbContext.Versions
                                                 .OrderByDescending(v => v.DateCreated)
                                                 .FirstOrDefaultAsync();
            return currentVersion;
        }

        /// <summary>
        /// Changes the newest row in place instead of adding a new one. When no row exists, nothing
        /// is saved and null is returned.
        /// </summary>
        public async Task<valdaRia.Domain.Core.Models.Version?> UpdateVersion(string versionNumber)
        {
            var currentVersion = await _dbContext.Versions
                                                 .OrderByDescending(v => v.DateCreated)
                                                 .FirstOrDefaultAsync();

            if (currentVersion != null)
            {
                // Resetting DateCreated below keeps this row the newest, so later GetVersion calls
                // return it.
                currentVersion.VersionNumber = versionNumber;
                currentVersion.DateCreated = DateTime.UtcNow; // Cập nhật ngày mới theo thời điểm hiện tại
                _dbContext.Versions.Update(currentVersion);
                await _dbContext.SaveChangesAsync();
            }

            return currentVersion;
        }
    }
}
