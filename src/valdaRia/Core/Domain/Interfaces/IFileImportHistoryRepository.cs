/*
 * Records file import history and pages it for the MUI grid by company code and file extension,
 * optionally narrowed to one input file name.
 */
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface IFileImportHistoryRepository : IRepository<FileImportHistory>
    {
        Task<bool> CreateHistoryAsync(FileImportHistory history);
        Task<MuiDataGridResponse<FileImportHistoryDto>> GetAllAsync(string companyCode, string fileExtension, MuiDataGridQueryOption query);
        Task<MuiDataGridResponse<FileImportHistoryDto>> GetListByInputFileNameAsync(string companyCode, string inputFileName, string fileExtension, MuiDataGridQueryOption query);
    }
}
