namespace valdaRia.Core.Domain.Models.Enums
{
    /// <summary>
    /// Status of an e-mail or SMS delivery, stored in EmailDeliveryReport.StatusId and in
    /// JobTaskDetail.EmailStatusId / SmsstatusId. 2002 is "sent"; 9999 is the "other" status
    /// that the e-mail summaries leave out.
    /// </summary>
    public enum DeliveryStatus
    {
        Sending = 2001,
        Completed = 2002,
        Blacklist = 2003
    }
}
