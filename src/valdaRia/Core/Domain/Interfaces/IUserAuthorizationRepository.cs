/*
 * UserAuthorization repository with lookups by user or by a list of product codes. Its writes
 * create, move or deactivate access, return bools and record the acting user.
 */
using valdaRia.Core.Domain.Models;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface IUserAuthorizationRepository : IRepository<UserAuthorization>
    {
        Task<List<UserAuthorization>> GetByUserId(string userId);
        Task<List<UserAuthorization>> GetByProductCode(List<string> productCodes);
        /// <summary>
        /// Each ProductUserAuth carries a PreviusProductCode, so one batch can shift several users'
        /// access between products.
        /// </summary>
        Task<bool> UpdateProductUserAuthorization(List<ProductUserAuth> userAuthData, string user);
        Task<bool> UpdateUserAuthorizationInActive(UserAuthorization userAuthData, string user);
        Task<bool> UpdateUserAuthorizationInActiveByUserId(string userId, string user, bool? statusAvtive);
        Task<bool> CreateUserAuthorization(string userId, string productCode, string sectionName, string user);
    }
}
