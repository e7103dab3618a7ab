namespace valdaRia.Core.Domain.Models.Enums
{
    /// <summary>
    /// The family a Status row belongs to. Rows store the member's name in Status.StatusType, so
    /// renaming a member breaks the match with stored rows.
    /// </summary>
    public enum StatusType
    {
        Job,
        Email,
        Sms,
        Rd
    }
}
