namespace valdaRia.Core.Domain.Models.Enums
{
    /// <summary>
    /// Processing status written to JobTask.StatusId and JobTaskDetail.StatusId. The code reads
    /// the ranges: from 1006 a document is ready for e-mail and SMS, below 2000 (or 9999) it counts
    /// as an existing document, from 9100 (except 9999) it is no longer live, and 9991 to 9999 are
    /// the finished jobs that may be regenerated.
    /// </summary>
    public enum JobStatus
    {
        Generated = 1006,
        Failed = 2000,
        Cancelled = 9100,
        Completed = 9999
    }
}
