using System;

namespace valdaRia.Core.Domain.Models
{
    /// <summary>
    /// A document dated in a range, with when it was cancelled if it was
    /// (procedure Report_JobTaskDetail_WithCancelHistory).
    /// </summary>
    public class ReportJobTaskDetailWithCancelHistory
    {
        public string EtaxNo { get; set; }
        public string DocumentNo { get; set; }
        public string DocumentType { get; set; }
        public string CompanyCode { get; set; }
        public int StatusId { get; set; }
        public DateTime? DateDocument { get; set; }
        public DateTime? DateCancelled { get; set; }
    }
}
