/*
 * Manages per-user product authorization rows on top of the generic repository base. It covers
 * lookups of active rows by user, lookups by product code, product reassignment, bulk activation
 * changes, and first-time creation. Each update method loads every row for one user and edits the
 * tracked entities with one shared timestamp and the acting user's name. It then persists
 * everything with one save, returning true when any row was written. Rows are switched off through
 * IsActive rather than removed.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Domain.Core.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Dapper.SqlMapper;
using ZonedDateTime;

namespace valdaRia.Core.Data.Repository
{
    public class UserAuthorizationRepository : Repository<UserAuthorization>, IUserAuthorizationRepository
    {
        public UserAuthorizationRepository(ValdaRiaDbContext context) : base(context)
        {
        }

        public Task<List<UserAuthorization>> GetByUserId(string userId)
        {
            // Returns only rows whose IsActive is true; rows with false or null are left out.
            return GetAll().Where(w => w.UserId == userId && w.IsActive == true).ToListAsync();
        }
        public Task<List<UserAuthorization>> GetByProductCode(List<string> productCodes)
        {
            // There is no IsActive filter, so inactive rows for those codes come back too. An
            // empty list matches nothing.
            return GetAll().Where(w => productCodes.Contains(w.ProductCode)).ToListAsync();
        }
        public async Task<bool> UpdateProductUserAuthorization(List<ProductUserAuth> userAuthData, string user)
        {
            // userAuthData must hold at least one entry, because its first UserId picks the rows
            // loaded. Entries for other users match none of them. Each entry either moves the user
            // from PreviusProductCode to ProductCode or, when the two are equal, only changes the
            // section.
            List<UserAuthorization> userAuthorization = await DbSet.Where(w => w.UserId == userAuthData[0].UserId).ToListAsync();
            var today = ZonedDateTimeHelper.Now;
            if (userAuthorization != null)
            {
                foreach (var up in userAuthorization)
                {
                    foreach (var ua in userAuthData)
                    {
                        // On a product change the old row is always deactivated. If the user
                        // already has a row for the new code, active or not, that row is
                        // reactivated with the new section. Otherwise a new active row is added.
                        // Example: a user with only an active P1 row and an entry P1→P2 ends with
                        // P1 inactive and a new active P2 row.
                        if (up.UserId == ua.UserId && up.ProductCode == ua.PreviusProductCode && ua.ProductCode != ua.PreviusProductCode)
                        {
                            UserAuthorization addUserAuth = await DbSet.FirstOrDefaultAsync(w => w.UserId == ua.UserId && w.ProductCode == ua.ProductCode);

                            if (addUserAuth != null)
                            {
                                addUserAuth.IsActive = true;
                                addUserAuth.SectionName = ua.SectionName;
                                addUserAuth.DateModified = today;
                                addUserAuth.ModifiedBy = user;
                                up.IsActive = false;
                                up.DateModified = today;
                                up.ModifiedBy = user;
                                Db.UpdateRange(addUserAuth);
                            }
                            else
                            {
                                up.IsActive = false;
                                up.DateModified = today;
                                up.ModifiedBy = user;
                                // Each product switched to a code with no existing row gets a row of its own.
                                UserAuthorization userAuthAddData = new UserAuthorization();
                                userAuthAddData.UserId = ua.UserId;
                                userAuthAddData.ProductCode = ua.ProductCode;
                                userAuthAddData.SectionName = ua.SectionName;
                                userAuthAddData.DateCreated = today;
                                userAuthAddData.CreatedBy = user;
                                userAuthAddData.IsActive = true;
                                Db.Add(userAuthAddData);
                            }
                        }

                        // When the code is the same before and after, only the section and audit
                        // fields change; IsActive is left as it is.
                        if (up.UserId == ua.UserId && up.ProductCode == ua.ProductCode && up.ProductCode == ua.PreviusProductCode)
                        {
                            up.SectionName = ua.SectionName;
                            up.DateModified = today;
                            up.ModifiedBy = user;
                        }
                    }
                }
                // Every loaded row is marked modified, including untouched ones, before the single
                // save.
                Db.UpdateRange(userAuthorization);
            }
            return await Db.SaveChangesAsync() > 0;
        }
        public async Task<bool> UpdateUserAuthorizationInActive(UserAuthorization userAuthData, string user)
        {
            List<UserAuthorization> userAuthorization = await DbSet.Where(w => w.UserId == userAuthData.UserId).ToListAsync();
            var today = ZonedDateTimeHelper.Now;
            if (userAuthorization != null)
            {
                foreach (UserAuthorization db in userAuthorization)
                {
                    // Flips each row: true becomes false, false becomes true, and null stays null.
                    db.IsActive = db.IsActive == null ? null : !db.IsActive;
                    db.DateModified = today;
                    db.ModifiedBy = user;
                    Db.UpdateRange(userAuthorization);
                }
            }
            // Returns false for a user with no rows, since nothing is saved.
            return await Db.SaveChangesAsync() > 0;
        }
        public async Task<bool> UpdateUserAuthorizationInActiveByUserId(string userId, string user, bool? statusAvtive)
        {
            List<UserAuthorization> userAuthorization = await DbSet.Where(w => w.UserId == userId).ToListAsync();
            var today = ZonedDateTimeHelper.Now;
            if (userAuthorization != null)
            {
                foreach (UserAuthorization db in userAuthorization)
                {
                    // Every row of the user gets the same status, including null, whatever its
                    // previous value.
                    db.IsActive = statusAvtive;
                    db.DateModified = today;
                    db.ModifiedBy = user;
                }
                Db.UpdateRange(userAuthorization);
            }

            return await Db.SaveChangesAsync() > 0;
        }
        public async Task<bool> CreateUserAuthorization(string userId, string productCode, string sectionName, string user)
        {
            // A row is created only for a user with no rows at all, active or inactive. Otherwise
            // nothing is written and false is returned.
            if (!await Db.UserAuthorizations.AnyAsync(c => c.UserId == userId))
            {
                var userAuthorization = new UserAuthorization();
                var today = ZonedDateTimeHelper.Now;
                userAuthorization.UserId = userId;
                userAuthorization.ProductCode = productCode;
                userAuthorization.SectionName = sectionName;
                userAuthorization.DateCreated = today;
                userAuthorization.CreatedBy = user;
                userAuthorization.IsActive = true;
                Db.Add(userAuthorization);
                return await Db.SaveChangesAsync() > 0;
            }
            return false;
        }
    }
}
