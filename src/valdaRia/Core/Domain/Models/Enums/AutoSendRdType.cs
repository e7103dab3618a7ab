namespace valdaRia.Core.Domain.Models.Enums
{
    /// <summary>
    /// When documents are sent to the Revenue Department automatically. The number is stored in
    /// CompanyProfile.AutoSendRdType; a null there means no automatic sending.
    /// </summary>
    public enum AutoSendRdType
    {
        /// <summary>01:00 on the next day.</summary>
        NextDay = 1,

        /// <summary>01:00 after CompanyProfile.AutoSendRdCustomDay days (3 when unset).</summary>
        Custom = 2,

        /// <summary>01:00 on the cutoff day of the following month.</summary>
        DayOfTheMonth = 3
    }
}
