/*
 * Creates, updates and reads a company's storage provider setting by company code; create and
 * update report success as a bool.
 */
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface ICompanyStorageProviderRepository
    {
        Task<bool> CreateAsync(CompanyStorageProvider model, CancellationToken cancellationToken = default);
        Task<bool> UpdateAsync(CompanyStorageProvider model, CancellationToken cancellationToken = default);
        Task<CompanyStorageProvider> GetByCompanyCodeAsync(string companyCode, CancellationToken cancellationToken);
    }
}
