/*
 * WebHookActivity repository whose AddAsync returns a WebHookActivity, with an update and a list
 * by e-tax number.
 */
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface IWebHookActivityRepository : IRepository<WebHookActivity>
    {
        Task<WebHookActivity> AddAsync(WebHookActivity activity);
        Task UpdateAsync(WebHookActivity activity);
        Task<List<WebHookActivity>> GetByEtaxNoAsync(string etaxNo);
    }
}
