/*
 * Names a storage provider type and its connection string for a company, with an active flag.
 */
namespace valdaRia.Domain.Core.Models
{
    public class CompanyStorageProvider
    {
        public int Id { get; set; }
        public string CompanyCode { get; set; }
        public string Type { get; set; }
        public string ConnectionString { get; set; }
        public bool IsActive { get; set; }
    }
}
