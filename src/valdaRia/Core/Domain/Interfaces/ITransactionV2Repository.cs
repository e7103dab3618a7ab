/*
 * Per-company document counts for a data grid query, split by e-mail, SMS and RD status, each
 * nullable and cancellable. It also gives a plain transaction count whose date bounds arrive as
 * strings.
 */
using valdaRia.Core.Domain.Core.Dtos;
using valdaRia.Domain.Core.ViewModels;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface ITransactionV2Repository
    {
        Task<TransactionCountDto?> GetDocumentByEmailCount(string companyCode, MuiDataGridQueryOption query, CancellationToken cancellationToken);
        Task<TransactionCountDto?> GetDocumentBySmsCount(string companyCode, MuiDataGridQueryOption query, CancellationToken cancellationToken);
        Task<TransactionRdStatusCountDto?> GetDocumentByRdStatusCount(string companyCode, MuiDataGridQueryOption query, CancellationToken cancellationToken);
        Task<int> GetTransactionCountByCompany(string companyCode, string dateStart, string dateEnd, CancellationToken cancellationToken);
    }
}
