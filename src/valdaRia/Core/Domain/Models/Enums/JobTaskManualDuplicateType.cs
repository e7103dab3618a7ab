namespace valdaRia.Core.Domain.Models.Enums
{
    /// <summary>
    /// Where a duplicate document number and type was found when a manual job is checked.
    /// </summary>
    public enum JobTaskManualDuplicateType
    {
        /// <summary>Repeated inside the request body.</summary>
        Body = 1,

        /// <summary>Already stored in the database.</summary>
        Database = 2
    }
}
