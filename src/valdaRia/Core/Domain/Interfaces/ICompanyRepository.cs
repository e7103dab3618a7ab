/*
 * Company reads and writes for grids fed by Syncfusion data-adapter requests; ICompanyV2Repository
 * serves the MUI data grid instead. Add and update take a CreateUpdateCompanyViewModel and the
 * acting user name, and report success as a bool.
 */
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface ICompanyRepository : IRepository<Company>
    {
        Task<List<CompanyViewModel>> GetActiveCompanyAsync();
        Task<ListWithIndexOf<CompanyViewModel>> GetAll(SyncfusionDataAdapterRequest adapterRequest);
        Task<Company> GetByCompanyCode(string companyCode);
        Task<Company> GetByCustomerCodeAsync(string customerCode);
        Task<Company> GetBySubDomain(string subDomain);
        Task<DateTime> GetDayRecordDisplayLimitAsync(string companyCode);
        Task<ListWithIndexOf<CompanySummary>> GetCompaiesSummary(SyncfusionDataAdapterRequest adapterRequest);
        Task<List<Company>> GetCompanyByTenantId(Guid? tenantId);
        /// <summary>
        /// The example app calls this with a view model and the user name admin and prints the
        /// returned bool. The mapping profile leaves the audit columns and the state to the
        /// repository.
        /// </summary>
        Task<bool> AddCompany(CreateUpdateCompanyViewModel companyData, string userName);
        Task CreateSystemuser(Company company, bool updated = false);
        Task<bool> UpdateCompany(CreateUpdateCompanyViewModel companyData, string userName);
        Task<bool> UpdateCompanyInActive(string companyCode, string userName);
        Task<Company> GetByGuid(Guid uid);
        Task<Company> GetByRefClientId(int refClientId);
        Task<Guid> GetGuidByCompanyCode(string companyCode);
        Task<List<Company>> GetAllCompaniesAsync();
    }
}
