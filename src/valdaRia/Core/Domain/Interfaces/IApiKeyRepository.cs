/*
 * Contract for a company's stored API keys: count them, create one, look one up or test it by
 * token, list the active ones and deactivate one by its integer id.
 */
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface IApiKeyRepository
    {
        Task<int> IsApiKeyCountByCompanyCode(string companyCode);
        Task<int> CreateApiKey(ApiKey apiKey);
        Task<ApiKey> GetApiKeyByTokenAsync(string token);
        Task<bool> IsApiKeyExistsAsync(string token);
        Task<List<ApiKey>> GetAllActiveKeyByCompanyCode(string companyCode);
        Task<int> InActiveApiKey(int apiKey);
    }
}
