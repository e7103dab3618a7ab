/*
 * Stores and reads Product rows through Entity Framework, where a product is keyed by company
 * code, product code and template number. Lookups use AsNoTracking, so their results are detached
 * and edits to them are not saved. The update methods instead load tracked rows, change them and
 * save once at the end. Adds and updates pack the output options into one WorkingFlag bitmask, and
 * updates keep the template tokens of the same key in step with the product.
 */
using AutoMapper;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZonedDateTime;

namespace valdaRia.Core.Data.Repository
{
    public class ProductRepository : Repository<Product>, IProductRepository
    {
        /// <summary>
        /// Maps the incoming view model onto a new Product in AddProduct.
        /// </summary>
        private readonly IMapper mapper;
        private readonly ITemplateTokenRepository templateTokenRepository;

        public ProductRepository(ValdaRiaDbContext context,
            IMapper mapper,
            ITemplateTokenRepository templateTokenRepository)
            : base(context)
        {
            this.mapper = mapper;
            this.templateTokenRepository = templateTokenRepository;
        }

        #region Get..

        /// <summary>
        /// Only an active row counts; returns null when the key matches no row or only inactive
        /// ones.
        /// </summary>
        public async Task<Product> GetCompanyProductByKey(string companyCode, string productCode, string templateNo)
        {
            return await DbSet.AsNoTracking()
                                    .FirstOrDefaultAsync(w => w.CompanyCode == companyCode
                                                           && w.ProductCode == productCode
                                                           && w.TemplateNo == templateNo
                                                           && w.IsActive == true);
        }

        /// <summary>
        /// Returns every product of the company, active or not; an unknown company gives an empty
        /// list, not null.
        /// </summary>
        public async Task<List<Product>> GetProductByCompany(string companyCode)
        {
            return await DbSet.AsNoTracking()
                              .Where(w => w.CompanyCode == companyCode)
                              .ToListAsync();
        }

        /// <summary>
        /// Ignores IsActive and template number; with several matching rows the one returned is not
        /// fixed, since the query has no ordering.
        /// </summary>
        public async Task<Product> GetProductByCompanyProfileCode(string companyCode, string companyProfileCode)
        {
            return await DbSet.AsNoTracking()
                              .Where(p => p.CompanyCode == companyCode &&
                                          p.CompanyProfileCode == companyProfileCode)
                              .FirstOrDefaultAsync();
        }

        public async Task<Product> GetProductBySubDomain(string subDomain)
        {
            return await DbSet.AsNoTracking()
                                .FirstOrDefaultAsync(w => w.SubDomain == subDomain && w.IsActive == true);
        }

        /// <summary>
        /// Null or empty input yields null rather than an empty list, so callers must test for
        /// null; otherwise Contains becomes an SQL IN over the codes, across all companies.
        /// </summary>
        public async Task<List<Product>> GetByCodeAsync(List<string> productCodes)
        {
            if (productCodes == null || productCodes.Count == 0)
            {
                return null;
            }

            return await DbSet
                .AsNoTracking()
                .Where(w => productCodes.Contains(w.ProductCode))
                .ToListAsync();
        }

        /// <summary>
        /// Without a template number the first row of the product is returned whatever its
        /// template, so a product with templates 0001 and 0002 may yield either; neither branch
        /// filters on IsActive.
        /// </summary>
        public async Task<Product> GetProductDetailByCompany(string productCode, string companyCode, string templateNo = null)
        {
            if (string.IsNullOrEmpty(templateNo))
            {
                return await DbSet.AsNoTracking()
                                    .FirstOrDefaultAsync(w => w.CompanyCode == companyCode &&
                                                              w.ProductCode == productCode);
            }

            return await DbSet.AsNoTracking()
                                .FirstOrDefaultAsync(w => w.CompanyCode == companyCode &&
                                                          w.ProductCode == productCode &&
                                                          w.TemplateNo == templateNo);
        }


        #endregion

        #region ADD..

        public async Task<bool> AddProduct(ProductViewModel productData, string user, int templateCount)
        {
            // A null view model still inserts a product, with only the fields set below.
            var product = productData != null ? mapper.Map<Product>(productData) : new Product();
            var today = ZonedDateTimeHelper.Now;

            if (productData != null)
            {
                // Bits are XML 1, PDF 2, PDF/A-3 4, signing 8 and printing 16. XML is tested with
                // != false, so it is set unless it is explicitly false. Example: XML, PDF and
                // signing give 1 + 2 + 8 = 11. UpdateProduct packs the same bits and must stay in
                // step with this.
                product.WorkingFlag =
                      (productData.IsXml != false ? 1 : 0)
                    + (productData.IsPdf ? 2 : 0)
                    + (productData.IsPdfa3 ? 4 : 0)
                    + (productData.IsSigning ? 8 : 0)
                    + (productData.IsPrinting ? 16 : 0);
            }
            else
            {
                product.WorkingFlag = 0;
            }

            product.DateCreated = today;
            product.CreatedBy = user;
            product.IsActive = true;
            // Pads the count to four digits: 3 becomes 0003, while 12345 stays 12345 and is not
            // cut.
            product.TemplateNo = $"{templateCount:0000}";

            Db.Add(product);

            // True when at least one row was written.
            return await Db.SaveChangesAsync() > 0;
        }

        #endregion

        #region  Update..

        /// <summary>
        /// Returns false at once for a null view model, without touching the database.
        /// </summary>
        public async Task<bool> UpdateProduct(ProductViewModel productData, string user)
        {
            if (productData == null)
            {
                return false;
            }

            // Tracked lookup by the product's key, so the changes below are saved by the single
            // save at the end.
            var product = await DbSet.FirstOrDefaultAsync(w => w.CompanyCode == productData.CompanyCode
                                                            && w.ProductCode == productData.ProductCode
                                                            && w.TemplateNo == productData.TemplateNo);

            // One timestamp serves the product and all its tokens, so they carry the same
            // modification time.
            var today = ZonedDateTimeHelper.Now;

            // When no row matches the key nothing changes, and the save below then returns false
            // unless the context already holds other pending changes.
            if (product != null)
            {
                product.ProductName = productData.ProductName;
                product.WorkingFlag =
                      (productData.IsXml != false ? 1 : 0)
                    + (productData.IsPdf ? 2 : 0)
                    + (productData.IsPdfa3 ? 4 : 0)
                    + (productData.IsSigning ? 8 : 0)
                    + (productData.IsPrinting ? 16 : 0);
                product.IsZipXml = productData.IsZipXml;
                product.IsZipPdf = productData.IsZipPdf;
                product.SignatureAppearanceId = productData.SignatureAppearanceId;
                product.EmailTemplateId = productData.EmailTemplateId;
                product.SmstemplateId = productData.SmstemplateId;
                product.EmailAlert = productData.EmailAlert;
                product.BasePath = productData.BasePath;
                product.WorkflowPath = productData.WorkflowPath;
                product.InputPath = productData.InputPath;
                product.OutputPath = productData.OutputPath;
                product.CronGenerateBatch = productData.CronGenerateBatch;
                product.CronReturn = productData.CronReturn;
                product.IsAutoSendMail = productData.IsAutoSendMail;
                product.IsAutoSendSms = productData.IsAutoSendSms;
                product.IsAutoSendRd = productData.IsAutoSendRd;
                product.CronSendRd = productData.CronSendRd;
                product.IsDocOne = productData.IsDocOne;
                product.IsExternalSftp = productData.IsExternalSftp;
                product.ExternalSftphost = productData.ExternalSftphost;
                product.ExternalSftpport = productData.ExternalSftpport;
                product.ExternalSftpusername = productData.ExternalSftpusername;
                product.ExternalSftppassword = productData.ExternalSftppassword;
                product.ExternalSftppath = productData.ExternalSftppath;
                product.PdfNameFormat = productData.PdfNameFormat;
                product.XmlNameFormat = productData.XmlNameFormat;
                product.ReportNameFormat = productData.ReportNameFormat;
                product.RdReportNameFormat = productData.RdReportNameFormat;
                product.DateModified = today;
                product.ModifiedBy = user;
                product.CanEditEmail = productData.CanEditEmail;
                product.CanEditSmsTelNo = productData.CanEditSmsTelNo;
                // Signing is kept both as bit 8 of WorkingFlag and in its own column.
                product.IsSigning = productData.IsSigning;

                // Each token in the request is written to its own row of the product's key, in row
                // order; a token with no row left gets a new, active one. This throws if the token
                // list is null.
                var templateTokens = await Db.TemplateTokens.Where(w => w.CompanyCode == productData.CompanyCode
                                                                     && w.ProductCode == productData.ProductCode
                                                                     && w.TemplateNo == productData.TemplateNo)
                                                            .OrderBy(w => w.Id).ToListAsync();
                // Rows beyond the number of request tokens are left as they are, neither removed
                // nor deactivated. Example: with three stored rows and two tokens, rows one and
                // two get the new tokens and row three keeps its old one; with four tokens, all
                // three are rewritten and one row is added.
                var tokenIndex = 0;
                foreach (var token in productData.TemplateTokens)
                {
                    // ElementAtOrDefault gives null past the end of the list, which selects the
                    // new row; Entity returns the tracked instance, so the assignments below are
                    // saved with it.
                    var templateToken = templateTokens.ElementAtOrDefault(tokenIndex++)
                                        ?? Db.Add(new TemplateToken { CompanyCode = productData.CompanyCode, ProductCode = productData.ProductCode,
                                                                      TemplateNo = productData.TemplateNo, IsActive = true, DateCreated = today, CreatedBy = user }).Entity;

                    templateToken.Token = token.Token;
                    templateToken.DateModified = today;
                    templateToken.ModifiedBy = user;
                }

                // The product is already tracked; Update marks every property modified, so all
                // columns are written, not just the changed ones.
                Db.Update(product);
            }

            return await Db.SaveChangesAsync() > 0;
        }

        /// <summary>
        /// Toggles the active state instead of setting a given one. The match ignores template
        /// number, so for a product with several templates only the first row found flips.
        /// productData must not be null.
        /// </summary>
        public async Task<bool> UpdateProductInActive(ProductViewModel productData, string userName)
        {
            var product = await DbSet.FirstOrDefaultAsync(w => w.ProductCode == productData.ProductCode &&
                                                               w.CompanyCode == productData.CompanyCode);

            var today = ZonedDateTimeHelper.Now;

            if (product != null)
            {
                // IsActive is nullable: true becomes false, false becomes true, and null stays
                // null.
                product.IsActive = !product.IsActive;
                product.DateModified = today;
                product.ModifiedBy = userName;

                // Only the template tokens of this product's key receive the new state. A product
                // match needs both the product and company codes.
                foreach (var templateToken in await Db.TemplateTokens.Where(w => w.CompanyCode == product.CompanyCode
                                                                              && w.ProductCode == product.ProductCode
                                                                              && w.TemplateNo == product.TemplateNo).ToListAsync())
                {
                    // Tokens copy the product's new state, null included.
                    templateToken.IsActive = product.IsActive;
                    templateToken.DateModified = today;
                    templateToken.ModifiedBy = userName;
                }

                Db.Update(product);
            }

            return await Db.SaveChangesAsync() > 0;
        }

        /// <summary>
        /// Update Product Is Active By Company Code
        /// </summary>
        /// <param name="companyCode">company code</param>
        /// <param name="user">user name</param>
        /// <param name="isActive">true or false</param>
        /// <returns></returns>
        public async Task<bool> UpdateProductInActiveByCompanyCode(string companyCode, string user, bool? isActive)
        {
            // Loads every product of the company tracked, whatever its template; their template
            // tokens are not changed here, unlike in UpdateProductInActive. A null isActive stores
            // null, which the active-only lookups treat as inactive.
            var products = await DbSet.Where(w => w.CompanyCode == companyCode)
                                      .ToListAsync();

            var today = ZonedDateTimeHelper.Now;

            if (products != null)
            {
                foreach (var item in products)
                {
                    item.IsActive = isActive;
                    item.DateModified = today;
                    item.ModifiedBy = user;
                }

                Db.UpdateRange(products);
            }

            // A company with no products saves nothing and gives false.
            return await Db.SaveChangesAsync() > 0;
        }

        /// <summary>
        /// Matches the product code across all companies and templates, active or not; Equals
        /// becomes plain SQL equality.
        /// </summary>
        public async Task<Product> GetProductByCodeAsync(string productCode)
        {
            return await DbSet.AsNoTracking()
                              .FirstOrDefaultAsync(w => w.ProductCode.Equals(productCode));
        }

        #endregion

    }
}
