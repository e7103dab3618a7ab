using System;

namespace valdaRia.Domain.Core.ViewModels
{
    /// <summary>
    /// Asks for the delivered-job counts of one client (Companies.RefClientId) in a date range.
    /// </summary>
    public class TransactionReportRequestModel
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int ClientId { get; set; }
    }
}
