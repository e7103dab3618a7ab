/*
 * Pairs a company tax id with a profile code; Id is the key.
 */
namespace valdaRia.Domain.Core.Models
{
    public class RdProfile
    {
        public int Id { get; set; }
        public string CompanyTaxId { get; set; }
        public string ProfileCode { get; set; }
    }
}
