/*
 * Finds an RD profile by profile code, or by company code through a parameter named companyTaxId.
 */
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface IRdProfileRepository : IRepository<RdProfile>
    {
        Task<RdProfile> FindByCompanyCodeAsync(string companyTaxId);
        Task<RdProfile> FindByProfileCodeAsync(string profileCode);
    }
}
