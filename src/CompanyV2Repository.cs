/*
 * Reads and writes company data in two ways. Grid and report reads build raw SQL and run it
 * through Dapper on the Entity Framework context's connection. Lookups and updates use Entity
 * Framework queries and SaveChangesAsync. Each grid read runs a count query and a data query with
 * the same parameters and wraps both results in a MuiDataGridResponse. GetLastCompanyCode finds a
 * new company code by pairing GenCompanyCode with IsExistCompanyByCodeAsync until it reaches an
 * unused code.
 */
using System.Data;
using System.Reflection.Metadata;
using Dapper;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using ZonedDateTime;

namespace valdaRia.Core.Data.Repository
{
    public class CompanyV2Repository(ValdaRiaDbContext context) : Repository<Company>(context), ICompanyV2Repository
    {
        protected readonly ValdaRiaDbContext DbContext = context;

        public async Task<MuiDataGridResponse<CompanyViewModel>> GetAll(MuiDataGridQueryOption request)
        {
            // The statement builder gets the Companies table, CompanyCode as its column argument,
            // a column list that renames CompanyCode and CompanyName to the view model's Code and
            // Name, and a filter that keeps only active rows; it returns a total-count query and a
            // data query that share one parameter set.
            var sqlScript = request.CreateSqlStatement<CompanyViewModel>("[dbo].[Companies]", "CompanyCode", "[CompanyCode] [Code], [CompanyName] [Name]", "[IsActive] = 1", false);
            var total = await DbContext.Database.GetDbConnection().QueryAsync<int>(sqlScript.TotalRowQuery, sqlScript.QueryParameters);
            // The count query yields one value; FirstOrDefault gives 0 if no row comes back.
            var rowCount = total.FirstOrDefault();
            var response = new MuiDataGridResponse<CompanyViewModel>(await DbContext.Database.GetDbConnection().QueryAsync<CompanyViewModel>(sqlScript.DataQuery, sqlScript.QueryParameters), rowCount, request.ToPagingViewModel());

            return response;
        }

        public async Task<MuiDataGridResponse<CompanySummary>> GetCompaniesSummary(MuiDataGridQueryOption request, string keyword = "")
        {
            // The source is the CompanySummary table-valued function, so its @Keyword argument is
            // not among the builder's parameters and has to be added below.
            var sqlScript = request.CreateSqlStatement<CompanySummary>("dbo.CompanySummary(@Keyword)", "CompanyCode", "*", "", false);
            // Starts from the builder's parameters so that @Keyword can be added alongside them.
            var parameters = new DynamicParameters(sqlScript.QueryParameters);
            // A null keyword is sent as an empty string; the count query and the data query both
            // use this same parameter set.
            parameters.Add("@Keyword", keyword ?? "");
            var total = await DbContext.Database.GetDbConnection().QueryAsync<int>(sqlScript.TotalRowQuery, parameters);
            var rowCount = total.FirstOrDefault();
            var response = new MuiDataGridResponse<CompanySummary>(await DbContext.Database.GetDbConnection().QueryAsync<CompanySummary>(sqlScript.DataQuery, parameters), rowCount, request.ToPagingViewModel());

            return response;
        }

        public async Task<bool> IsCompanyExist(string taxId, int refClientId, CancellationToken cancellationToken)
        {
            // Matches when the stored TaxId contains the given value as a substring or when the
            // client reference id is equal, so either condition alone reports the company as
            // existing.
            var isExist = await DbContext.Companies.Where(x => x.TaxId.Contains(taxId) || x.RefClientId == refClientId).AsNoTracking().AnyAsync(cancellationToken);
            return isExist;
        }

        /// <summary>
        /// Returns the first free code and the next counter value. Example: three codes start with
        /// AB, so AB00003 is tried; if it is taken, AB00004 is tried and, if free, the result is
        /// (AB00004, 5). With an empty prefix every company is counted, but the generated codes
        /// start with GO.
        /// </summary>
        public async Task<(string code, int count)> GetLastCompanyCode(string prefix, CancellationToken cancellationToken)
        {
            var query = Db.Companies.Select(x => x);
            if (!string.IsNullOrEmpty(prefix))
            {
                query = query.Where(c => c.CompanyCode.StartsWith(prefix));
            }
            int count = await query.AsNoTracking().CountAsync(cancellationToken);
            string result = "";
            do
            {
                result = GenCompanyCode(prefix, count);
                count += 1;
            } while (await IsExistCompanyByCodeAsync(result, cancellationToken));
            return (result, count);
        }

        public async Task<bool> IsExistCompanyByCodeAsync(string companyCode, CancellationToken cancellationToken)
        {
            var isExist = await Db.Companies.Where(x => x.CompanyCode == companyCode).AsNoTracking().AnyAsync(cancellationToken);
            return isExist;
        }

        /// <summary>
        /// Pads the counter to at least five digits: prefix AB and count 42 give AB00042, and an
        /// empty or null prefix gives GO00042. A count of 123456 gives AB123456, because the format
        /// never truncates.
        /// </summary>
        public static string GenCompanyCode(string prefix, int count)
        {
            if (!string.IsNullOrEmpty(prefix))
            {
                return $"{prefix}{count:00000}";
            }
            else
            {
                return $"GO{count:00000}";
            }
        }
        public async Task<Company> AddCompanyAsync(Company model, CancellationToken cancellationToken)
        {
            Db.Companies.Add(model);
            await Db.SaveChangesAsync(cancellationToken);
            return model;
        }

        public async Task<Company?> GetCompanyByCodeAsync(string companyCode, CancellationToken cancellationToken)
        {
            var entity = await Db.Companies.Where(x => x.CompanyCode == companyCode).AsNoTracking().FirstOrDefaultAsync(cancellationToken);
            return entity;
        }

        public async Task<List<CompanySummary>?> GetCompaniesXlsx(string companyCode, ReportQueryXlsx request)
        {
            var comp = await DbContext.Companies.FirstOrDefaultAsync(c => c.CompanyCode == companyCode);
            // Returns null when no company has this code.
            if (comp == null)
            {
                return null;
            }

            // Missing date bounds default to the company's creation date and the current time; the
            // request object is changed in place, so the caller sees the filled dates.
            request.StartDate ??= comp.DateCreated;
            request.EndDate ??= ZonedDateTimeHelper.Now;

            var sql = $@"SELECT * FROM dbo.CompanySummary( @Keyword)";

            var parameters = new DynamicParameters();
            parameters.Add("@Keyword", request.Keyword);

            return (await DbContext.Database.GetDbConnection().QueryAsync<CompanySummary>(sql, parameters)).ToList();
        }

        public async Task<bool> IsCertificateExist(string companyCode, CancellationToken cancellationToken)
        {
            var isExist = await Db.CompanyCertificates.Where(x => x.CompanyCode == companyCode).AsNoTracking().AnyAsync(cancellationToken);
            return isExist;
        }

        public async Task<bool> UpdateCompanyForLineMessage(string companyCode, string hasKey)
        {
            // Fills only fields that are still null, so an existing hash key or subdomain is kept;
            // the subdomain defaults to the company code.
            var comp = await DbSet.FirstOrDefaultAsync(w => w.CompanyCode == companyCode);
            var today = ZonedDateTimeHelper.Now;
            if (comp != null)
            {
                comp.HashKey = comp.HashKey ?? hasKey;
                comp.SubDomain = comp.SubDomain ?? companyCode;
                comp.DateModified = today;
                Db.Update(comp);
            }

            // SaveChangesAsync runs even when no company matched; it then writes nothing and the
            // method returns false.
            return await Db.SaveChangesAsync() > 0;
        }

        public async Task<bool> UpdateOnboardingCompletion(string companyCode)
        {
            // Returns false without saving when the code is unknown; otherwise marks onboarding as
            // done and stamps the completion time.
            var comp = DbSet.FirstOrDefault(w => w.CompanyCode == companyCode);
            if (comp is null)
            {
                return false;
            }

            comp.OnboardingComplete = true;
            comp.OnboardingCompletedAt = ZonedDateTimeHelper.Now;

            Db.Update(comp);
            return await Db.SaveChangesAsync() > 0;
        }
    }
}
