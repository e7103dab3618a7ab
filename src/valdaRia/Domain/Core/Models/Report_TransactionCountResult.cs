namespace valdaRia.Domain.Core.Models
{
    /// <summary>
    /// Row of the procedure dbo.Report_TransactionCount.
    /// </summary>
    public class Report_TransactionCountResult
    {
        /// <summary>
        /// 1 e-mail, 2 SMS, 3 both.
        /// </summary>
        public int DeliveryMethod { get; set; }
        public int Count { get; set; }
    }
}
