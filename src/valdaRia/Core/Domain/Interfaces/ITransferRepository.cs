/*
 * Transfer report pages for a company, through either a PagingViewModel or a
 * SyncfusionDataAdapterRequest, plus a synchronous builder that makes a conversation id from a tax
 * id.
 */
using valdaRia.Core.Domain.Models;
using valdaRia.Domain.Core.ViewModels;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface ITransferRepository
    {
        Task<ListWithIndexOf<TransferDeliveryReport>> GetTransferReports(string companyCode, PagingViewModel paging);
        Task<ListWithIndexOf<TransferDeliveryReport>> GetTransferReports(string companyCode, SyncfusionDataAdapterRequest adapterRequest);
        string GenerateConversationId(string taxId);
    }
}
