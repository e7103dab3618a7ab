/*
 * A record of one file imported for a company. ValdaRiaDbContext maps it to the table
 * FileImportHistories with ToTable, not by its class name.
 */
namespace valdaRia.Domain.Core.Models
{
    public class FileImportHistory
    {
        public int Id { get; set; }
        public string CompanyCode { get; set; }
        public string InputFileName { get; set; }
        public string FileExtension { get; set; }
        public DateTime DateCreated { get; set; }
        public string CreatedBy { get; set; }
    }
}
