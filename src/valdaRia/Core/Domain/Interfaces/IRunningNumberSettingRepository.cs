/*
 * Reads and writes a company's RunningNumberSetting rows, adding and updating them in batches. It
 * also checks whether a prefix is in use and increments an end number keyed by company and
 * document code.
 */
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface IRunningNumberSettingRepository : IRepository<RunningNumberSetting>
    {
        Task<List<RunningNumberSetting>> GetByCompanyCode(string companyCode);
        Task<List<RunningNumberSetting>> AddRangeAsync(List<RunningNumberSetting> runningNumberSettings);
        Task<List<RunningNumberSetting>> UpdateRangeAsync(List<RunningNumberSetting> runningNumberSettings);
        /// <summary>
        /// documentCode is nullable here, unlike in IncrementEndNumberAsync.
        /// </summary>
        Task<bool> IsPrefixInUseAsync(string companyCode, string prefix, string? documentCode);
        Task<int> IncrementEndNumberAsync(string companyCode, string documentCode, int startAt);
    }
}
