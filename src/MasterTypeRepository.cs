/*
 * Reads MasterType rows without change tracking: a configuration value keyed by a DefaultConfig
 * enum, a single row by id, or the active children of a parent. Every query passes on the supplied
 * cancellation token.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Enums;
using valdaRia.Domain.Core.Models;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace valdaRia.Core.Data.Repository
{
    public class MasterTypeRepository : IMasterTypeRepository
    {
        protected readonly ValdaRiaDbContext DbContext;

        public MasterTypeRepository(ValdaRiaDbContext dbContext) => DbContext = dbContext;

        public async Task<string> GetValueByDefaultConfigAsync(DefaultConfig defaultConfig,
            CancellationToken cancellationToken)
        {
            // The enum's integer value serves as the row id; a missing or inactive row yields an
            // empty string rather than null.
            var data = await DbContext.MasterTypes.AsNoTracking()
                .FirstOrDefaultAsync(c => c.Id == (int)defaultConfig && c.IsActive, cancellationToken);

            return data == null ? string.Empty : data.Value;
        }

        public Task<MasterType> GetTypeById(int id, CancellationToken cancellationToken)
        {
            // Unlike the other two reads, this one does not check IsActive, so inactive rows are
            // returned too.
            return DbContext.MasterTypes.AsNoTracking().Where(it => it.Id == id)
                .FirstOrDefaultAsync(cancellationToken);
        }

        public Task<List<MasterType>> GetTypeByParentId(int parentId, CancellationToken cancellationToken)
        {
            return DbContext.MasterTypes.AsNoTracking().Where(it => it.ParentId == parentId && it.IsActive)
                .ToListAsync(cancellationToken: cancellationToken);
        }
    }
}
