using System;

namespace valdaRia.Core.Domain.Models
{
    /// <summary>
    /// A company with its product and document counts (table-valued function dbo.CompanySummary).
    /// </summary>
    public class CompanySummary
    {
        public string CompanyCode { get; set; }
        public string CompanyName { get; set; }
        public string TaxId { get; set; }
        public bool? IsActive { get; set; }
        public DateTime DateCreated { get; set; }
        public int TotalProduct { get; set; }
        public int TotalDocument { get; set; }

        /// <summary>Searchable text of the company (code, name and tax id).</summary>
        public string Keyword { get; set; }
    }
}
