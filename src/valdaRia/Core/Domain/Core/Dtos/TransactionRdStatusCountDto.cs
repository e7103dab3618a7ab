namespace valdaRia.Core.Domain.Core.Dtos
{
    /// <summary>
    /// Documents sent to the Revenue Department counted by status group.
    /// </summary>
    public class TransactionRdStatusCountDto
    {
        public int Scheduled { get; set; }
        public int Pending { get; set; }
        public int Success { get; set; }
        public int Rejected { get; set; }
        public int Cancel { get; set; }
    }
}
