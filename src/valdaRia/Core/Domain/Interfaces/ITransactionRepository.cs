/*
 * Transaction counts as view models, either for a TransactionReportRequestModel or for one company
 * code.
 */
using valdaRia.Domain.Core.ViewModels;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface ITransactionRepository
    {
        Task<ReportTransactionViewModel> GetTransactionCountAsync(TransactionReportRequestModel model);
        Task<CompanyTransactionViewModel> GetTransactionCountByCompanyCodeAsync(string companyCode);
    }
}
