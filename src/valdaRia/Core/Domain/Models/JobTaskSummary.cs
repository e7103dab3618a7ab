using System;

namespace valdaRia.Core.Domain.Models
{
    /// <summary>
    /// A job with its document counts (table-valued function dbo.JobTaskSummary).
    /// </summary>
    public class JobTaskSummary
    {
        public string ETaxNo { get; set; }
        public string JobOrderNo { get; set; }
        public string CompanyCode { get; set; }
        public int StatusId { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime? DateRegenerated { get; set; }
        public int TotalDocument { get; set; }
        public int CompletedDocument { get; set; }

        /// <summary>Searchable text of the job (numbers and company).</summary>
        public string Keyword { get; set; }
    }
}
