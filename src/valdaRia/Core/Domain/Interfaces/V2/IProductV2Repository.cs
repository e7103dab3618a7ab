/*
 * Product grid pages per company, either shaped by a MuiDataGridQueryOption or with no query
 * options at all.
 */
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Domain.Core.ViewModels;

namespace valdaRia.Core.Domain.Interfaces.V2
{
    public interface IProductV2Repository
    {
        Task<MuiDataGridResponse<ProductV2ViewModel>> GetAll(MuiDataGridQueryOption request, string companyCode);
        Task<MuiDataGridResponse<ProductV2ViewModel>> GetAllByCompanyId(string companyCode);
    }
}
