using System;

namespace valdaRia.Domain.Core.ViewModels
{
    /// <summary>
    /// Delivered-job counts of one client in a date range. Jobs sent both ways count toward
    /// EmailQty and SmsQty.
    /// </summary>
    public class ReportTransactionViewModel
    {
        public int ClientId { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int JobQty { get; set; }
        public int EmailQty { get; set; }
        public int SmsQty { get; set; }
    }
}
