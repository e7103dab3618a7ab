/*
 * Product reads by company, template, profile code, sub-domain or product code. Add, update and
 * deactivation calls take the acting user and report success as a bool.
 */
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface IProductRepository : IRepository<Product>
    {
        Task<Product> GetCompanyProductByKey(string companyCode, string productCode, string templateNo);
        Task<List<Product>> GetProductByCompany(string companyCode);
        Task<Product> GetProductByCompanyProfileCode(string companyCode, string companyProfileCode);
        Task<Product> GetProductBySubDomain(string subDomain);
        Task<List<Product>> GetByCodeAsync(List<string> productCodes);
        Task<Product> GetProductDetailByCompany(string productCode, string companyCode, string templateNo = null);
        /// <summary>
        /// The example app adds product INV with templateCount 1 and then reads it back with
        /// template number 0001. The mapping profile leaves Id, WorkingFlag, IsActive and the audit
        /// columns to the repository.
        /// </summary>
        Task<bool> AddProduct(ProductViewModel productData, string user, int templateCount);
        Task<bool> UpdateProduct(ProductViewModel productData, string user);
        Task<bool> UpdateProductInActive(ProductViewModel productData, string userName);
        Task<bool> UpdateProductInActiveByCompanyCode(string companyCode, string user, bool? isActive);
        Task<Product> GetProductByCodeAsync(string productCode);
    }
}
