/*
 * Addresses keyed by lineUserId and a long address id. Adding returns a LineLiffAddressResponse,
 * while update and delete return bools. Lookups list a user's addresses or fetch one of them, and
 * a guest Guid can be given a lineUserId.
 */
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;

namespace valdaRia.Core.Domain.Interfaces.V2
{
    public interface ILineLiffAddressRepository
    {
        Task<LineLiffAddressResponse> AddAddressAsync(LineLiffAddress address);
        Task<bool> UpdateAddressAsync(LineLiffAddress newAddress);
        Task<bool> DeleteAddressByKeyAsync(string lineUserId, long addressId);
        Task<List<LineLiffAddress>> GetAddressByLineUserIdAsync(string lineUserId);
        Task<LineLiffAddress> GetAddressByAddressIdAsync(string lineUserId, long addressId);
        Task<bool> UpdateLineUserIdByGuestGuIdAsync(string lineUserId, Guid guestGuId);
    }
}
