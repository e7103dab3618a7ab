/*
 * Reads and updates User rows through Entity Framework, on top of the generic Repository base.
 * Lookups run without tracking. Each update loads the tracked row, changes a few fields, stamps
 * DateModified and ModifiedBy, and saves. The company-wide activation update also passes each user
 * to the authorization repository, so their authorizations receive the same active flag.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ZonedDateTime;

namespace valdaRia.Core.Data.Repository
{
    public class UserRepository(ValdaRiaDbContext context, IUserAuthorizationRepository userAuthorizationRepository) : Repository<User>(context), IUserRepository
    {
        private readonly IUserAuthorizationRepository userAuthorizationRepository = userAuthorizationRepository;

        public Task<User?> GetUserByIdAsync(string userId)
        {
            // Loads the user's company through the CompanyCodeNavigation relationship; returns
            // null if no user has this id.
            return GetAll().Include(i => i.CompanyCodeNavigation).AsNoTracking().FirstOrDefaultAsync(w => w.UserId == userId);
        }

        public Task<List<User>> GetUserByIdsAsync(List<string> userIds)
        {
            // The id list becomes an IN filter; an empty list gives an empty result.
            return GetAll().AsNoTracking().Where(w => userIds.Contains(w.UserId)).ToListAsync();
        }

        public Task<User?> GetSystemUserByIdAsync(string userId)
        {
            // Same shape as GetUserByIdAsync, but it queries DbSet directly instead of the base
            // GetAll query.
            return DbSet.AsNoTracking().Include(i => i.CompanyCodeNavigation).FirstOrDefaultAsync(w => w.UserId == userId);
        }

        public Task<List<User>> GetAllUserByCompany(string companyCode)
        {
            return DbSet.AsNoTracking().Where(w => w.CompanyCode == companyCode).ToListAsync();
        }

        public async Task<bool> UpdateUserInActive(User userData, string user)
        {
            var oldValue = await DbSet.FirstOrDefaultAsync(w => w.UserId == userData.UserId);
            var today = ZonedDateTimeHelper.Now;
            if (oldValue != null)
            {
                // Flips the stored flag instead of taking a value from userData, so calling it
                // twice restores the original state; a null flag stays null.
                oldValue.IsActive = !oldValue.IsActive;
                oldValue.DateModified = today;
                oldValue.ModifiedBy = user;

                Db.Update(oldValue);
            }

            return await Db.SaveChangesAsync() > 0;
        }

        public async Task<bool> UpdateUserInActiveByCompanyCode(string companyCode, string user, bool? isActive)
        {
            // Loads every user of the company as tracked entities, whatever their current flag.
            var usersData = await DbSet.Where(w => w.CompanyCode == companyCode).ToListAsync();
            var today = ZonedDateTimeHelper.Now;
            if (usersData != null)
            {
                foreach (var useData in usersData)
                {
                    // The same flag, which may be null, is written to every user; authorization
                    // updates run one user at a time, before the single save below.
                    useData.IsActive = isActive; 
                    useData.DateModified = today;
                    useData.ModifiedBy = user;

                    // Update this user authorization InActive
                    await userAuthorizationRepository.UpdateUserAuthorizationInActiveByUserId(useData.UserId, user, isActive);
                }

                Db.UpdateRange(usersData);
            }

            // True when the save reports at least one written row.
            return await Db.SaveChangesAsync() > 0;
        }

        public async Task<bool> UpdateUserInfo(User userData, string user)
        {
            var oldValue = await DbSet.FirstOrDefaultAsync(w => w.UserId == userData.UserId);
            var today = ZonedDateTimeHelper.Now;
            if (oldValue != null)
            {
                // Only DisplayName is copied from userData; when the user is not found nothing is
                // saved and the result is false.
                oldValue.DisplayName = userData.DisplayName;
                oldValue.DateModified = today;
                oldValue.ModifiedBy = user;

                Db.Update(oldValue);
            }
            return await Db.SaveChangesAsync() > 0;
        }

        public async Task<bool> UpdateUserLanguage(User userData, string user)
        {
            var oldValue = await DbSet.FirstOrDefaultAsync(w => w.UserId == userData.UserId);
            if (oldValue != null)
            {
                oldValue.LanguageId = userData.LanguageId;
                oldValue.DateModified = ZonedDateTimeHelper.Now;
                oldValue.ModifiedBy = user;

                Db.Update(oldValue);
            }
            return await Db.SaveChangesAsync() > 0;
        }

        public async Task UpdateLastLoginAsync(string userId, DateTime dateAccess)
        {
            var result = await DbSet.FirstOrDefaultAsync(it => it.UserId == userId);
            if (result is null)
            {
                // An unknown user id is ignored silently, with no error and no save.
                return;
            }

            // Only DateLastLogin changes; DateModified and ModifiedBy are left as they were.
            result.DateLastLogin = dateAccess;

            Db.Update(result);
            await Db.SaveChangesAsync();
        }
    }
}
