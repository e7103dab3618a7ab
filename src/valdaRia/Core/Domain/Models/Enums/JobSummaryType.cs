namespace valdaRia.Core.Domain.Models.Enums
{
    /// <summary>
    /// What the Job_Summary procedure counts; sent to it as the number.
    /// </summary>
    public enum JobSummaryType
    {
        /// <summary>Count jobs (JobTasks).</summary>
        Job = 1,

        /// <summary>Count documents (JobTaskDetails).</summary>
        Document = 2
    }
}
