/*
 * Reads a company profile's certificate details by profile id, either all of them or the single
 * active one.
 */
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface ICertificateDetailRepository
    {
        Task<List<CertificateDetail>> GetByCompanyByProfileIdAsync(int companyProfileId, CancellationToken cancellationToken);
        Task<CertificateDetail> GetActiveByProfileIdAsync(int companyProfileId, CancellationToken cancellationToken);
    }
}
