/*
 * Reads a company's D365 integration scenarios: all of them, one by scenario id, or one by
 * subscription id and company profile code. The single lookups have nullable results.
 */
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces
{
    public interface ID365IntegrationScenarioRepository : IRepository<D365IntegrationScenario>
    {
        Task<List<D365IntegrationScenario>> GetByCompanyCode(string companyCode, CancellationToken cancellationToken);
        Task<D365IntegrationScenario?> GetByScenarioId(string companyCode, int scenarioId, CancellationToken cancellationToken);
        Task<D365IntegrationScenario?> GetBySubscription(string subscriptionId, string companyProfileCode, CancellationToken cancellationToken);
    }
}
