/*
 * Manages address rows stored per LineUserId, with an optional guest GuId. Before a row is saved
 * as primary, the user's existing primary rows are cleared through DisableDefaultAddress. Adding
 * runs the clear and the insert in one transaction. Updating and deleting use ExecuteUpdate and
 * ExecuteDelete keyed by both the user id and the address id, so an address id alone cannot reach
 * another user's row. Guest rows can be moved to a user id, and a lookup by user id falls back to
 * the GuId. Errors while adding are sent to Exceptionless and turned into a NotImplemented
 * response.
 */
using Exceptionless;
using valdaRia.Core.Domain.Interfaces.V2;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZonedDateTime;

namespace valdaRia.Core.Data.Repository.V2
{
    public class LineLiffAddressRepository : ILineLiffAddressRepository
    {
        private readonly ValdaRiaDbContext _dbContext;

        public LineLiffAddressRepository(ValdaRiaDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        /// <summary>
        /// Returns a response holding the saved address on success, or a NotImplemented status with
        /// a message. DateCreated and DateModified are always set here, replacing any values the
        /// caller sent.
        /// </summary>
        public async Task<LineLiffAddressResponse> AddAddressAsync(LineLiffAddress address)
        {
            try
            {
                // Both saves run in one transaction, so the old default is unset only if the new
                // row is saved too.
                await using var transaction = await _dbContext.Database.BeginTransactionAsync();

                //clear default first
                if (address.IsPrimaryAddress && !await DisableDefaultAddress(address.LineUserId))
                {
                    // Leaving without a commit lets the await using dispose the transaction, which
                    // rolls back anything it started.
                    return new LineLiffAddressResponse(valdaRia.Domain.Core.Enums.HttpStatusCode.NotImplemented, "Error occurred while saving address");
                }

                address.DateCreated = ZonedDateTimeHelper.Now;
                address.DateModified = ZonedDateTimeHelper.Now;
                _dbContext.LineLiffAddress.Add(address);

                // If no rows are written, control falls through to the failure response and the
                // uncommitted transaction is rolled back on dispose, together with the cleared
                // default.
                if (await _dbContext.SaveChangesAsync() > 0)
                {
                    await transaction.CommitAsync();
                    return new LineLiffAddressResponse(address);
                }

                return new LineLiffAddressResponse(valdaRia.Domain.Core.Enums.HttpStatusCode.NotImplemented, "Failed to save address");
            }
            catch (Exception ex)
            {
                // Any exception, including one from the commit, is reported and turned into a
                // response instead of being rethrown.
                ex.ToExceptionless().Submit();
                return new LineLiffAddressResponse(valdaRia.Domain.Core.Enums.HttpStatusCode.NotImplemented, "Error occurred while saving address");
            }
        }

        public async Task<bool> UpdateAddressAsync(LineLiffAddress newAddress)
        {
            //clear default first
            if (newAddress.IsPrimaryAddress
                && await _dbContext.LineLiffAddress.AnyAsync(it => it.LineUserId == newAddress.LineUserId && it.AddressId == newAddress.AddressId))
            {
                // This clears every default of the user, including this same row; the update below
                // sets the flag again. A key that matches no row leaves the defaults as they are.
                if (!await DisableDefaultAddress(newAddress.LineUserId))
                {
                    // Stops before any update when the old default could not be cleared.
                    return false;
                }
            }

            //find
            //update data
            var updatedRows = await _dbContext.LineLiffAddress.Where(it => it.LineUserId == newAddress.LineUserId && it.AddressId == newAddress.AddressId)
                 .ExecuteUpdateAsync(setter => setter
                 .SetProperty(p => p.RecipientName, newAddress.RecipientName)
                 .SetProperty(p => p.RecipientDepartment, newAddress.RecipientDepartment)
                 .SetProperty(p => p.MemberName, newAddress.MemberName)
                 .SetProperty(p => p.CompanyName, newAddress.CompanyName)
                 .SetProperty(p => p.CompanyDisplayName, newAddress.CompanyDisplayName)
                 .SetProperty(p => p.TaxId, newAddress.TaxId)
                 .SetProperty(p => p.Phone, newAddress.Phone)
                 .SetProperty(p => p.HouseNumber, newAddress.HouseNumber)
                 .SetProperty(p => p.Alley, newAddress.Alley)
                 .SetProperty(p => p.Floor, newAddress.Floor)
                 .SetProperty(p => p.Building, newAddress.Building)
                 .SetProperty(p => p.Road, newAddress.Road)
                 .SetProperty(p => p.PostalCode, newAddress.PostalCode)
                 .SetProperty(p => p.SubDistrictCode, newAddress.SubDistrictCode)
                 .SetProperty(p => p.DistrictCode, newAddress.DistrictCode)
                 .SetProperty(p => p.ProvinceCode, newAddress.ProvinceCode)
                 .SetProperty(p => p.AddressType, newAddress.AddressType)
                 .SetProperty(p => p.IsPrimaryAddress, newAddress.IsPrimaryAddress)
                 .SetProperty(p => p.Country, newAddress.Country)
                 .SetProperty(p => p.AdditionalInfo, newAddress.AdditionalInfo)
                 .SetProperty(p => p.DateModified, ZonedDateTimeHelper.Now)
                 );

            return updatedRows > 0;
        }

        public async Task<bool> DeleteAddressByKeyAsync(string lineUserId, long addressId)
        {
            // The delete runs directly in the database. Because the user id is part of the filter,
            // another user's address id deletes nothing and the method returns false.
            var ret = await _dbContext.LineLiffAddress.Where(w => w.LineUserId == lineUserId && w.AddressId == addressId)
                .ExecuteDeleteAsync();
            return ret > 0;
        }

        public async Task<List<LineLiffAddress>> GetAddressByLineUserIdAsync(string lineUserId)
        {
            // A null, empty or whitespace id returns an empty list without a query.
            if (string.IsNullOrWhiteSpace(lineUserId))
            {
                return new List<LineLiffAddress>();
            }

            // These rows are tracked, so if a caller edits them, a later SaveChanges on the same
            // context (including the one in DisableDefaultAddress) would also write those edits.
            var list = await _dbContext.LineLiffAddress.Where(w => w.LineUserId == lineUserId).ToListAsync();
            // When nothing is stored under the id and it parses as a Guid, it is treated as a
            // guest GuId, so guest rows not yet moved to a user can still be found.
            if (list.Count == 0 && Guid.TryParse(lineUserId, out var guidValue))
            {
                list = await _dbContext.LineLiffAddress.Where(w => w.GuId == guidValue).ToListAsync();
            }

            return list;
        }

        public async Task<LineLiffAddress> GetAddressByAddressIdAsync(string lineUserId, long addressId)
        {
            // A blank user id or an address id of zero or less returns null without a query.
            if (string.IsNullOrWhiteSpace(lineUserId) || addressId <= 0)
            {
                return null;
            }

            return await _dbContext.LineLiffAddress.Where(w => w.LineUserId == lineUserId && w.AddressId == addressId).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Moves every address saved under the guest GuId to the given user id; when that user
        /// already has a default address, the guest's addresses come over as not primary.
        /// </summary>
        public async Task<bool> UpdateLineUserIdByGuestGuIdAsync(string lineUserId, Guid guestGuId)
        {
            // hasDefault is read once before the update and goes into the UPDATE as a fixed value.
            var hasDefault = await _dbContext.LineLiffAddress.AnyAsync(it => it.LineUserId == lineUserId && it.IsPrimaryAddress);
            var ret = await _dbContext.LineLiffAddress.Where(it => it.GuId == guestGuId)
                .ExecuteUpdateAsync(setter => setter
                .SetProperty(p => p.LineUserId, lineUserId)
                .SetProperty(p => p.IsPrimaryAddress, p => p.IsPrimaryAddress && !hasDefault)
                .SetProperty(p => p.DateModified, ZonedDateTimeHelper.Now)
                );
            // Returns false when no row carries the guest GuId.
            return ret > 0;
        }

        /// <summary>
        /// Loads the tracked default rows and saves them, so it commits any other pending changes
        /// in the context at the same time. Failures are only logged and false is returned, on
        /// which both callers stop.
        /// </summary>
        private async Task<bool> DisableDefaultAddress(string lineUserId)
        {
            try
            {
                (await _dbContext.LineLiffAddress.Where(it => it.LineUserId == lineUserId && it.IsPrimaryAddress).ToListAsync()).ForEach(it =>
                {
                    // Only the flag on the tracked entities changes here; SaveChanges then writes
                    // those rows.
                    it.IsPrimaryAddress = false;
                });

                // When the user has no primary row there is nothing to save, yet the method still
                // returns true so callers go on.
                await _dbContext.SaveChangesAsync();
                return true;
            }
            catch (Exception ex)
            {
                ex.ToExceptionless().Submit();
                return false;
            }
        }
    }
}
