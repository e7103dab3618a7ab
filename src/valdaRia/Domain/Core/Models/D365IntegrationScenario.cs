/*
 * Links a company and profile code to a subscription id and integration scenario number, with an
 * active flag.
 */
namespace valdaRia.Domain.Core.Models
{
    public class D365IntegrationScenario
    {
        public int Id { get; set; }
        public string CompanyCode { get; set; }
        public string CompanyProfileCode { get; set; }
        public string SubscriptionId { get; set; }
        public int IntegrationScenarioId { get; set; }
        public bool IsActive { get; set; }
    }
}
