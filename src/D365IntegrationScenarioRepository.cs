/*
 * Read-only lookups of D365 integration scenarios, each run with AsNoTracking, so edits to the
 * returned entities are not picked up by a later SaveChanges on this context. Two lookups filter
 * by company code. The third filters by subscription and company profile and returns only active
 * scenarios.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace valdaRia.Core.Data.Repository
{
    public class D365IntegrationScenarioRepository : Repository<D365IntegrationScenario>, ID365IntegrationScenarioRepository
    {
        private readonly ValdaRiaDbContext _context;

        public D365IntegrationScenarioRepository(ValdaRiaDbContext context) : base(context)
        {
            _context = context;
        }

        /// <summary>
        /// Returns active and inactive scenarios alike; the list is empty when the company has
        /// none.
        /// </summary>
        public async Task<List<D365IntegrationScenario>> GetByCompanyCode(string companyCode, CancellationToken cancellationToken)
        {
            return await _context.D365IntegrationScenarios
                .AsNoTracking()
                .Where(it => it.CompanyCode == companyCode)
                .ToListAsync(cancellationToken);
        }

        /// <summary>
        /// Returns null when the company has no scenario with this id.
        /// </summary>
        public async Task<D365IntegrationScenario?> GetByScenarioId(string companyCode, int scenarioId, CancellationToken cancellationToken)
        {
            return await _context.D365IntegrationScenarios
                .AsNoTracking()
                .Where(it => it.CompanyCode == companyCode && it.IntegrationScenarioId == scenarioId)
                .FirstOrDefaultAsync(cancellationToken);
        }

        /// <summary>
        /// Keys on subscriptionId and companyProfileCode rather than company code, and skips rows
        /// where IsActive is false. Returns null when there is no active match.
        /// </summary>
        public async Task<D365IntegrationScenario?> GetBySubscription(string subscriptionId, string companyProfileCode, CancellationToken cancellationToken)
        {
            return await _context.D365IntegrationScenarios
                .AsNoTracking()
                .Where(it => it.SubscriptionId == subscriptionId && it.CompanyProfileCode == companyProfileCode && it.IsActive)
                .FirstOrDefaultAsync(cancellationToken);
        }
    }
}
