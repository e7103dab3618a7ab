/*
 * Reads and maintains TemplateToken rows by token, by product and template, or by company.
 * Deactivation works at token or company level and records the acting user.
 */
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface ITemplateTokenRepository : IRepository<TemplateToken>
    {
        Task<TemplateToken> GetByToken(string token);
        Task<TemplateToken> GetTokenByKey(string productCode, string templateNo);
        Task<int> CountTemplateToken();
        Task<bool> UpdateTemplateTokenInActive(string token, string user);
        Task<bool> UpdateTemplateTokenInActiveByCompanyCode(string companyCode, string user, bool? isActive);
        Task<string> GetCompanyCodeByTokenAsync(string templateToken);
        Task<string> GetFirstTokenByCompanyCodeAsync(string companyCode);
        Task<TemplateToken> GetByProductCode(string productCode);
        /// <summary>
        /// Batch form of GetByProductCode that returns the tokens in a string-keyed dictionary
        /// rather than one at a time.
        /// </summary>
        Task<Dictionary<string, TemplateToken>> GetByProductCodes(List<string> productCode);
        Task<TemplateToken> AddTemplateToken(TemplateToken templateToken, string user);
    }
}
