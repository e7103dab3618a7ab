/*
 * MUI data grid counterpart of ICompanyRepository. It adds existence checks, the last code for a
 * prefix, XLSX report rows, and LINE message and onboarding updates.
 */
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface ICompanyV2Repository : IRepository<Company>
    {
        /// <summary>
        /// The example app asks for page 0 with 10 rows and reads RowCount and Result. Each
        /// CompanyViewModel's Code and Name come from CompanyCode and CompanyName through the
        /// mapping profile.
        /// </summary>
        Task<MuiDataGridResponse<CompanyViewModel>> GetAll(MuiDataGridQueryOption request);
        Task<MuiDataGridResponse<CompanySummary>> GetCompaniesSummary(MuiDataGridQueryOption request, string keyword = "");
        Task<bool> IsCompanyExist(string taxId, int refClientId, CancellationToken cancellationToken);
        /// <summary>
        /// Returns a tuple of a code and a count for the given prefix.
        /// </summary>
        Task<(string code, int count)> GetLastCompanyCode(string prefix, CancellationToken cancellationToken);
        Task<bool> IsExistCompanyByCodeAsync(string companyCode, CancellationToken cancellationToken);
        Task<Company> AddCompanyAsync(Company model, CancellationToken cancellationToken);
        Task<Company?> GetCompanyByCodeAsync(string companyCode, CancellationToken cancellationToken);
        /// <summary>
        /// The result is a nullable list, so a caller must handle null as well as an empty list.
        /// </summary>
        Task<List<CompanySummary>?> GetCompaniesXlsx(string companyCode, ReportQueryXlsx request);
        Task<bool> IsCertificateExist(string companyCode, CancellationToken cancellationToken);
        Task<bool> UpdateCompanyForLineMessage(string companyCode, string hasKey);
        Task<bool> UpdateOnboardingCompletion(string companyCode);
    }
}
