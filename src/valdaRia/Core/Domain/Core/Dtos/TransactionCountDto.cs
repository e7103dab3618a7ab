namespace valdaRia.Core.Domain.Core.Dtos
{
    /// <summary>
    /// E-mail or SMS documents counted by status group; Total leaves out the cancelled ones.
    /// </summary>
    public class TransactionCountDto
    {
        public int Queuing { get; set; }
        public int Success { get; set; }
        public int Error { get; set; }
        public int Cancel { get; set; }
        public int Total { get; set; }
    }
}
