/*
 * Reads and writes Customer rows through the base repository's DbSet and the ValdaRiaDbContext
 * passed to it. Lookups by exact tax id, or by a tax id fragment, run as Entity Framework queries.
 * The paged grid summary is built as Dapper parameters for the stored procedure
 * [dbo].[DataGrid_Customer]. AddCustomer and UpdateCustomerByTaxId each call SaveChangesAsync at
 * once, so any other changes already tracked on the same context are saved with them.
 * UpdateCustomerByTaxId falls back to GetByKey when the caller passes no row to update.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dapper;

namespace valdaRia.Core.Data.Repository
{
    public class CustomerRepository : Repository<Customer>, ICustomerRepository
    {
        /// <summary>
        /// The same context instance given to the base class; it is kept here for SaveChangesAsync
        /// and for running the grid procedure.
        /// </summary>
        private readonly ValdaRiaDbContext _context;

        public CustomerRepository(ValdaRiaDbContext context)
            : base(context)
        {
            _context = context;
        }

        public async Task<Customer> GetByKey(string taxId, string companyCode)
        {

            // Only taxId is checked here; companyCode goes into the query as given.
            if (string.IsNullOrEmpty(taxId))
            {
                throw new ArgumentNullException(nameof(taxId), "Key cannot be null or empty.");
            }

            // Returns null when no row matches. There is no ordering, so if several rows share the
            // pair, which one comes back is not fixed.
            var customerData = await DbSet.FirstOrDefaultAsync(w => w.TaxId == taxId && w.CompanyCode == companyCode);

            return customerData;
        }

        /// <summary>
        /// Maps the data grid's paging, sort, filter and quick search onto procedure parameters,
        /// and returns the response task without awaiting it.
        /// </summary>
        public Task<MuiDataGridResponse<CustomerSummary>> GetCustomerSummary(string companyCode, MuiDataGridQueryOption query)
        {
            DynamicParameters dynamicParameters = new DynamicParameters();

            dynamicParameters.Add("@CompanyCode", companyCode);
            dynamicParameters.Add("@Page", query.Page);
            dynamicParameters.Add("@PageSize", query.PageSize);

            // Only the first sort entry is sent, and later sort columns are dropped. With no sort
            // entry, @SortBy and @SortOrder are not added at all.
            if (query.SortModel.Count > 0)
            {
                dynamicParameters.Add("@SortBy", query.SortModel[0].Field);
                dynamicParameters.Add("@SortOrder", query.SortModel[0].Sort);
            }

            // Only items on the taxIdSchemeId field whose value is a non-empty JSON array are
            // kept; filters on any other field never reach the procedure.
            var valueFilterObjectData = query.FilterModel.Items.Where(it => it.Field == "taxIdSchemeId" && it.Value is JArray values && values.Count > 0);
            if (valueFilterObjectData.Any())
            {
                // Joins the values of the first "taxIdSchemeId" filter item into one
                // comma-separated string, e.g. ["1","2"] becomes "1,2". Any further items on that
                // field are ignored, and items whose value is not a non-empty array are skipped.
                string value = string.Join(",", valueFilterObjectData.Select(it => ((JArray)it.Value)).FirstOrDefault().ToList());
                dynamicParameters.Add("@Filter", value);
            }

            // Only the first quick filter word becomes @Keyword; for example, ["abc","def"] sends
            // just "abc".
            if (query.FilterModel.QuickFilterValues.Length > 0)
            {
                dynamicParameters.Add("@Keyword", query.FilterModel.QuickFilterValues[0]);
            }

            var queryStore = query.CreateProcedureStatement<CustomerSummary>("[dbo].[DataGrid_Customer]", dynamicParameters);

            return queryStore.ToMuiDataGridResponseAsync(_context, query);

        }

        /// <summary>
        /// Substring match within one company; for example, "123" finds a TaxId of "0123456". The
        /// result list can be empty but is never null.
        /// </summary>
        public async Task<List<Customer>> GetBySomeTaxId(string taxId, string companyCode)
        {
            if (string.IsNullOrEmpty(taxId))
            {
                throw new ArgumentNullException(nameof(taxId), "TaxId cannot be null or empty.");
            }

            var customerData = await DbSet
                                .Where(w => w.TaxId.Contains(taxId) && w.CompanyCode == companyCode)
                                .ToListAsync();

            return customerData;
        }
        
        /// <summary>
        /// Loads every customer of every company, with no filter and no paging.
        /// </summary>
        public async Task<List<Customer>> GetAllCustomer()
        {
            var customerData = await DbSet.ToListAsync();
            
            return customerData;
        }
        
        /// <summary>
        /// SaveChangesAsync returns the number of rows written. The customer is returned when at
        /// least one row was written, otherwise null.
        /// </summary>
        public async Task<Customer> AddCustomer(Customer customer)
        {
            DbSet.Add(customer);
            var result = await this._context.SaveChangesAsync();

            if(result > 0)
            {
                return customer;
            }

            return null;
        }
        
        /// <summary>
        /// Either returns true after saving or throws InvalidOperationException when no row is
        /// found by customerData's TaxId and CompanyCode.
        /// </summary>
        public async Task<Boolean> UpdateCustomerByTaxId(Customer customerData, Customer? customersToUpdate)
        {
            if(customersToUpdate == null) customersToUpdate = await GetByKey(customerData.TaxId, customerData.CompanyCode);

            if (customersToUpdate != null)
            {
                customersToUpdate.CompanyProfile = customerData.CompanyProfile;
                customersToUpdate.CustomerName = customerData.CustomerName;
                // TaxId is overwritten, but CompanyCode is not copied, so a row passed in by the
                // caller keeps its own company.
                customersToUpdate.TaxId = customerData.TaxId;
                customersToUpdate.TaxIdSchemeId = customerData.TaxIdSchemeId;
                customersToUpdate.EmailAddress = customerData.EmailAddress;
                customersToUpdate.Address1 = customerData.Address1;
                customersToUpdate.Address2 = customerData.Address2;
                customersToUpdate.CountryCode = customerData.CountryCode;
                customersToUpdate.ProvinceCode = customerData.ProvinceCode;
                customersToUpdate.DistrictCode = customerData.DistrictCode;
                customersToUpdate.SubDistrictCode = customerData.SubDistrictCode;
                customersToUpdate.PostCode = customerData.PostCode;
                customersToUpdate.PhoneNumber = customerData.PhoneNumber;
                customersToUpdate.BuildingNumber = customerData.BuildingNumber;
                customersToUpdate.BuildingName = customerData.BuildingName;
                customersToUpdate.Alley = customerData.Alley;
                customersToUpdate.Village = customerData.Village;
                customersToUpdate.VillageNumber = customerData.VillageNumber;
                customersToUpdate.Street = customerData.Street;
                customersToUpdate.LanguageCode = customerData.LanguageCode;

                // The row is marked as modified and saved at once, within this call.
                DbSet.Update(customersToUpdate);
                await _context.SaveChangesAsync();

                return true;
            }

            else if (customersToUpdate == null)
            {
                throw new InvalidOperationException("No customer found with the specified TaxId and CompanyCode.");
            }

            else 
            { 
                return false; 
            }
        }
    }
}
