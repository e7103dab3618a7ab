/*
 * Stores and looks up webhook activity records through the base repository's Db context, saving
 * each add or update immediately.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace valdaRia.Core.Data.Repository
{
    public class WebHookActivityRepository : Repository<WebHookActivity>, IWebHookActivityRepository
    {
        public WebHookActivityRepository(ValdaRiaDbContext context) : base(context) { }

        public async Task<WebHookActivity> AddAsync(WebHookActivity activity)
        {
            await Db.WebHookActivities.AddAsync(activity);
            await Db.SaveChangesAsync();
            return activity;
        }

        public async Task UpdateAsync(WebHookActivity activity)
        {
            Db.WebHookActivities.Update(activity);
            await Db.SaveChangesAsync();
        }

        /// <summary>
        /// Returns only active records with event type document.init for the given EtaxNo, or an
        /// empty list when none match.
        /// </summary>
        public async Task<List<WebHookActivity>> GetByEtaxNoAsync(string etaxNo)
        {
            return await Db.WebHookActivities
                .Where(w => w.EtaxNo == etaxNo && w.EventType == "document.init" && w.IsActive)
                .ToListAsync();
        }

    }
}
