namespace valdaRia.Core.Domain.Models.Enums
{
    /// <summary>
    /// Revenue Department transfer status of a document (JobTaskDetail.RdstatusId). The RD grid
    /// groups the codes: 4000 awaiting issue, 4001/4002 awaiting sending, 4003/9999 awaiting the
    /// taxpayer, 4009/9990 and 4004, 4008, 9100-9107, 9201-9204, 9401 send errors.
    /// </summary>
    public enum TransferRdStatus
    {
        /// <summary>Signed and not yet sent; a document with no status or this one is not sent.</summary>
        Signed = 4001,

        /// <summary>Sent to the Revenue Department.</summary>
        Sent = 4002
    }
}
