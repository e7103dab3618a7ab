/*
 * Customer lookups by tax id within a company, a paged MUI grid summary for a company, and add and
 * update calls.
 */
using valdaRia.Core.Domain.Models;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface ICustomerRepository : IRepository<Customer>
    {
        Task<Customer> GetByKey(string taxId, string companyCode);
        Task<MuiDataGridResponse<CustomerSummary>> GetCustomerSummary(string companyCode, MuiDataGridQueryOption query);
        Task<List<Customer>> GetBySomeTaxId(string taxId, string companyCode);
        Task<List<Customer>> GetAllCustomer();
        Task<Customer> AddCustomer(Customer customer);
        /// <summary>
        /// The second argument is nullable, so a caller may pass no existing customer to update.
        /// </summary>
        Task<Boolean> UpdateCustomerByTaxId(Customer customerData, Customer? customersToUpdate);
    }
}
