/*
 * Company profile lookups and changes on top of IRepository. It reads by profile id, tax id and
 * branch, company code, tenant or main company Guid and LINE LIFF id. Profiles are added and
 * updated from a CompanyProfileViewModel together with the acting user name. Further members set
 * the certificate request status, update the custom domain and count profiles under a main
 * company. Several lookups come in pairs, one returning a single profile and the other a list.
 */
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface ICompanyProfileRepository : IRepository<CompanyProfile>
    {
        Task<CompanyProfile> GetByCompanyProfileId(int companyProfileId);
        Task<CompanyProfile> GetByBranchNo(string taxId, string branchNo);
        Task<List<CompanyProfile>> GetByTaxId(string taxId);
        Task<List<CompanyProfile>> GetByCompanyCode(string companyCode);
        /// <summary>
        /// Overload of the line above that takes a list of company codes, so profiles for several
        /// companies come back in one call.
        /// </summary>
        Task<List<CompanyProfile>> GetByCompanyCode(List<string> companyCodes);
        Task<List<CompanyProfile>> GetByGuidAsync(Guid guid);
        Task<List<CompanyProfile>> GetProfileCustomDomainAsync();
        Task<CompanyProfile> AddProfile(CompanyProfileViewModel profileData, string userName);
        Task<CompanyProfile> UpdateProfile(CompanyProfileViewModel profileData, string userName);
        Task<CompanyProfile> GetCompanyByLineLiff(string lineLiff);
        Task<CompanyProfile> UpdateLineLiff(string companyCode, string lineLiff);
        Task<CompanyProfile> GetProfileByTenantAndTaxId(Guid guid, string taxId);
        Task<List<CompanyProfile>> GetProfilesByTenantAndTaxId(Guid guid, string taxId);
        Task<List<CompanyProfile>> GetByMainCompanyGuid(Guid uid);
        Task<int> GetCompanyProfileCountByMainCompanyGuid(Guid uid);
        /// <summary>
        /// Differs from GetByTaxId above only in casing and return type: this one returns a single
        /// profile, GetByTaxId a list.
        /// </summary>
        Task<CompanyProfile> GetbyTaxId(string taxId);
        Task<bool> SetCerRequestStatus(int companyProfileId, bool status);
        Task<bool> IsExistsByTenantId(Guid tenantId);
        Task<CompanyProfile> GetCompanyProfileByTaxId(string taxId, string companyCode);
        Task<List<CompanyProfile>> GetCompanyProfilesByCompanyCodeAsync(string companyCode);
        Task<List<CompanyProfile>> GetProfilesByTaxIdAsync(string taxId);
        /// <summary>
        /// The only synchronous member here. From the current date, the document date and the
        /// profile, it yields an optional auto-send-to-RD date; dayCutoff is 10 when the caller
        /// leaves it out.
        /// </summary>
        DateTime? GetDateAutoSendRD(DateTime dateCurrent, DateTime dateDocument, CompanyProfile companyProfile, int dayCutoff = 10);
        /// <summary>
        /// isActive is false when the caller omits it.
        /// </summary>
        Task UpdateCustomDomainAsync(string userId, int id, string customDomain, string customSenderName, bool isActive = false);
        Task<CompanyProfile> GetCompanyByCodeAndTantIdAsync(Guid tenantId, string companyCode);
        /// <summary>
        /// The result is nullable, so callers must handle an unknown company code. This method and
        /// the next three take a trackChange flag that the caller must pass.
        /// </summary>
        Task<CompanyProfile?> GetCompanyProfileByCompanyCodeAsync(string companyCode, bool trackChange);
        Task<List<CompanyProfile>> GetCompanyProfileByGuidAsync(Guid guid, bool trackChange);
        Task<List<CompanyProfile>> GetCompanyProfilesByMainCompanyCodeAsync(string companyCode, bool trackChange);
        Task<List<CompanyProfile>> GetCompanyProfilesByTenantIdAndTaxIdAsync(Guid tenantId, string taxId, bool trackChange);
    }
}
