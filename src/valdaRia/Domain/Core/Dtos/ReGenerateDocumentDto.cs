using System;

namespace valdaRia.Domain.Core.Dtos
{
    /// <summary>
    /// Selects the jobs to regenerate: one job by EtaxNo, or a company's jobs created between
    /// StartDate and EndDate (both inclusive).
    /// </summary>
    public class ReGenerateDocumentDto
    {
        public string EtaxNo { get; set; }
        public string CompanyCode { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        /// <summary>Include jobs that were already regenerated.</summary>
        public bool IsReGenerateJobTaskDetail { get; set; }

        /// <summary>Only jobs with this status; null or 0 means statuses 9991 to 9999.</summary>
        public int? StatusId { get; set; }
    }
}
