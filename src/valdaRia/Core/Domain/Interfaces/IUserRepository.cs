/*
 * User repository with nullable lookups by id, including a separate system-user lookup, and a
 * listing of a company's users. It has updates that return bools and record the acting user, and a
 * last-login write.
 */
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface IUserRepository : IRepository<User>
    {
        Task<User?> GetUserByIdAsync(string userId);
        Task<List<User>> GetUserByIdsAsync(List<string> userIds);
        Task<User?> GetSystemUserByIdAsync(string userId);
        Task<List<User>> GetAllUserByCompany(string companyCode);
        Task<bool> UpdateUserInActive(User userData, string user);
        /// <summary>
        /// isActive is nullable, and the method acts on a whole company, unlike UpdateUserInActive,
        /// which takes a single User.
        /// </summary>
        Task<bool> UpdateUserInActiveByCompanyCode(string companyCode, string user, bool? isActive);
        Task<bool> UpdateUserInfo(User userData, string user);
        Task<bool> UpdateUserLanguage(User userData, string user);
        Task UpdateLastLoginAsync(string userId, DateTime dateAccess);
    }
}
