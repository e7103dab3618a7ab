/*
 * One document of a job, with seller, buyer, totals, delivery statuses and line items. In the
 * model the pair EtaxNo and DocumentNo is an alternate key, and JobTaskDetailItem and
 * EmailDeliveryReport both reference it.
 */
namespace valdaRia.Domain.Core.Models
{
    /// <summary>
    /// One document of a job; EtaxNo and DocumentNo identify it.
    /// </summary>
    public class JobTaskDetail
    {
        /// <summary>
        /// The primary key, found by EF's naming convention; the EtaxNo and DocumentNo pair is a
        /// second, unique key.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Part of an alternate key, so EF rejects changing it on a tracked row; it also links the
        /// row to its JobTask.
        /// </summary>
        public string EtaxNo { get; set; }
        public string DocumentNo { get; set; }
        public string DocumentType { get; set; }
        public string CompanyCode { get; set; }
        public string ProductCode { get; set; }
        public string TemplateNo { get; set; }
        /// <summary>
        /// These ? annotations do not decide which columns are optional, because ValdaRiaDbContext
        /// removes that convention.
        /// </summary>
        public string? ConversationId { get; set; }
        public string? RefDocumentNo { get; set; }
        public string SellerTaxNo { get; set; }
        public string SellerName { get; set; }
        public string BuyerNo { get; set; }
        public string BuyerTaxNo { get; set; }
        public string BuyerName { get; set; }
        public string? EmailAddress1 { get; set; }
        public string? SmstelNo { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal VatAmount { get; set; }
        public int StatusId { get; set; }
        public int? EmailStatusId { get; set; }
        public int? SmsstatusId { get; set; }
        public int? RdstatusId { get; set; }
        public DateTime? DateDocument { get; set; }
        public DateTime DateCreated { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? DateRegenerated { get; set; }
        /// <summary>
        /// Empty on a new instance; once loaded, it holds the items whose ETaxNo and DocumentNo
        /// equal this row's pair.
        /// </summary>
        public ICollection<JobTaskDetailItem> JobTaskDetailItems { get; set; } = new List<JobTaskDetailItem>();
    }
}
