/*
 * Looks up the statuses of one kind without tracking them.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Domain.Core.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace valdaRia.Core.Data.Repository
{
    public class StatusRepository : Repository<Status>, IStatusRepository
    {
        public StatusRepository(ValdaRiaDbContext context) : base(context) { }

        public Task<List<Status>> GetByType(StatusType statusType)
        {
            // StatusType is stored as text, so the name of the enum member is compared, not its
            // numeric value.
            return DbSet.AsNoTracking().Where(w => w.StatusType == statusType.ToString()).ToListAsync();
        }
    }
}
