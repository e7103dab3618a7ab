using System;

namespace valdaRia.Domain.Core.ViewModels
{
    /// <summary>
    /// A row of [dbo].[FileImportHistories] as the file import grid shows it.
    /// </summary>
    public class FileImportHistoryDto
    {
        public int Id { get; set; }
        public string CompanyCode { get; set; }
        public string InputFileName { get; set; }
        public string FileExtension { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
