/*
 * Reads the products that belong to one company code and returns them wrapped in a data-grid
 * response. GetAll builds paged SQL from the grid's query options and runs it through Dapper on
 * the connection of the shared EF Core context. GetAllByCompanyId loads every matching row through
 * EF Core and maps the rows with Mapster. The context and mapper are supplied by the constructor,
 * and the repository is registered as scoped.
 */
using AutoMapper;
using Dapper;
using valdaRia.Core.Domain.Interfaces.V2;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Domain.Core.Models;
using Mapster;
using Microsoft.EntityFrameworkCore;

namespace valdaRia.Core.Data.Repository.V2
{
    /// <inheritdoc cref="IProductV2Repository"/>
    public class ProductV2Repository : IProductV2Repository
    {
        #region Private Properties

        protected readonly ValdaRiaDbContext DbContext;
        private readonly IMapper mapper;

        #endregion

        public ProductV2Repository(ValdaRiaDbContext dbContext, IMapper mapper)
        {
            DbContext = dbContext;
            this.mapper = mapper;
        }

        /// <summary>
        /// The count query and the data query come from one generated script and use the same
        /// parameters. The company filter is built as SQL text with each single quote doubled, so
        /// O'Neil becomes O''Neil. If the count query returns no row, FirstOrDefault gives 0 as the
        /// total.
        /// </summary>
        public async Task<valdaRia.Domain.Core.ViewModels.MuiDataGridResponse<ProductV2ViewModel>> GetAll(valdaRia.Domain.Core.ViewModels.MuiDataGridQueryOption request, string companyCode)
        {
            // Construct the SQL statement
            var script = request.CreateSqlStatement<ProductV2ViewModel>(
                $@"[dbo].[products]", "CompanyCode", "*", $@"[CompanyCode] = '{companyCode?.Replace("'", "''")}'");

            // Execute the query to get the total row count
            var rowCountResult = await DbContext.Database.GetDbConnection().QueryAsync<int>(
            sql: script.TotalRowQuery,
            param: script.QueryParameters);
            // Total record count
            var rows = rowCountResult.FirstOrDefault();

            //query data
            var queryResult = await DbContext.Database.GetDbConnection().QueryAsync<ProductV2ViewModel>(
            sql: script.DataQuery,
            param: script.QueryParameters);

            var result = new valdaRia.Domain.Core.ViewModels.MuiDataGridResponse<ProductV2ViewModel>(queryResult, rows, request.ToPagingViewModel());

            return result;
        }

        public async Task<valdaRia.Domain.Core.ViewModels.MuiDataGridResponse<ProductV2ViewModel>> GetAllByCompanyId(string companyCode)
        {
            // AsNoTracking loads the rows without change tracking. No paging is applied here, so
            // every product of the company is read into memory.
            var data = await DbContext.Products
                .AsNoTracking()
                .Where(c => c.CompanyCode == companyCode)
                .ToListAsync();
            // The total is the size of the loaded list, so it always equals the number of rows
            // returned.
            int totalRecords = data.Count;

            var result = data.Adapt<List<ProductV2ViewModel>>();

            return new valdaRia.Domain.Core.ViewModels.MuiDataGridResponse<ProductV2ViewModel>(result, totalRecords, new valdaRia.Domain.Core.ViewModels.PagingViewModel(totalRecords, 0, null));
        }
    }
}
