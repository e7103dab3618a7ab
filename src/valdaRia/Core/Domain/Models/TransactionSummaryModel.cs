using System;

namespace valdaRia.Core.Domain.Models
{
    /// <summary>
    /// Documents issued in one period (procedure Transactions_Summary; the period length is its
    /// date part).
    /// </summary>
    public class TransactionSummaryModel
    {
        public DateTime Period { get; set; }
        public int Total { get; set; }
        public int Success { get; set; }
        public int Error { get; set; }
    }
}
