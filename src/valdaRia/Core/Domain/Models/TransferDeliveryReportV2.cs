using System;

namespace valdaRia.Core.Domain.Models
{
    /// <summary>
    /// A row of the RD transfer grid (procedure DataGrid_TransferRd). StatusGroup: 1 success,
    /// 2 rejected, 3 cancel, 4 pending, 5 scheduled.
    /// </summary>
    public class TransferDeliveryReportV2
    {
        public string DocumentNo { get; set; }
        public string EtaxNo { get; set; }
        public string ProductCode { get; set; }
        public string DocumentType { get; set; }
        public string ConversationId { get; set; }
        public int? RdStatus { get; set; }
        public int StatusGroup { get; set; }
        public DateTime? IssueDate { get; set; }
    }
}
