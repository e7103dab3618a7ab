/*
 * Stores one string value against a company code, keyed by Id.
 */
namespace valdaRia.Domain.Core.Models
{
    public class CpaSetting
    {
        public int Id { get; set; }
        public string CompanyCode { get; set; }
        public string Value { get; set; }
    }
}
