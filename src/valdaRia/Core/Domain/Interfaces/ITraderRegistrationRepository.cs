/*
 * TraderRegistration repository for a grid page of TraderRegistrationViewModel rows, an Xlsx
 * export list per company, and single lookups by tax id or by profile code.
 */
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface ITraderRegistrationRepository : IRepository<TraderRegistration>
    {
        /// <summary>
        /// Takes no company code, unlike GetTradersXlsx.
        /// </summary>
        Task<MuiDataGridResponse<TraderRegistrationViewModel>> GetTraderRegistration(MuiDataGridQueryOption request);
        Task<TraderRegistration> GetTraderRegistrationByTaxId(string taxId);
        Task<List<TraderRegistration>> GetTradersXlsx(string companyCode, ReportQueryXlsx request);
        Task<TraderRegistration> FindByProfileCodeAsync(string profileCode);
    }
}
