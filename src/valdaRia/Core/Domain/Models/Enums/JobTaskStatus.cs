namespace valdaRia.Core.Domain.Models.Enums
{
    /// <summary>
    /// Status of a whole job (JobTask.StatusId).
    /// </summary>
    public enum JobTaskStatus
    {
        Complete = 9999
    }
}
