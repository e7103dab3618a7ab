/*
 * CompanyCertificate storage keyed several ways: by tax id, by batch Guid, by int id, or as the
 * active batch of a company and tax id pair. Writes add one certificate or update a list. The bulk
 * methods act by tax id or by company code, and each returns a bool.
 */
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces.V2
{
    public interface ICompanyCertificateRepository
    {
        Task<bool> AddCompanyCertificateAsync(CompanyCertificate companyCertificate, CancellationToken cancellationToken);
        Task<bool> UpdateCompanyCertificatesAsync(List<CompanyCertificate> companyCertificates, CancellationToken cancellationToken);
        Task<List<CompanyCertificate>> GetByTaxIdAsync(string taxId, CancellationToken cancellationToken);
        Task<List<CompanyCertificate>> GetByBatchIdAsync(Guid batchId, CancellationToken cancellationToken);
        Task<List<CompanyCertificate>> GetActiveBatch(string companyCode, string taxId, CancellationToken cancellationToken);
        Task<CompanyCertificate> GetByIdAsync(int id, CancellationToken cancellationToken);
        Task<bool> SetInActiveAllByTaxIdAsync(string taxId, CancellationToken cancellationToken);
        Task<bool> CancelAllByCompanyCodeAsync(string companyCode, CancellationToken cancellationToken);
        Task<bool> UpdatePaidAllByCompanyCodeAsync(string companyCode, CancellationToken cancellationToken);
    }
}
