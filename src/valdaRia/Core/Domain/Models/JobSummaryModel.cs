namespace valdaRia.Core.Domain.Models
{
    /// <summary>
    /// A company's jobs or documents counted by outcome (procedure Job_Summary).
    /// </summary>
    public class JobSummaryModel
    {
        public int Total { get; set; }
        public int Success { get; set; }
        public int Error { get; set; }
        public int Pending { get; set; }
    }
}
