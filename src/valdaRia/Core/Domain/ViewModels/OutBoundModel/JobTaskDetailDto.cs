/*
 * Carries one document of a job with its seller, buyer, amounts, status and dates, and its item
 * lines as JobTaskDetailItemDto values. JobTaskDetailItems has no initializer, so it stays null
 * unless a caller fills it, and readers must allow for that.
 */
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.ViewModels.OutBoundModel
{
    public class JobTaskDetailDto
    {
        public string EtaxNo { get; set; }
        public string DocumentNo { get; set; }
        public string DocumentType { get; set; }
        public string CompanyCode { get; set; }
        public string ProductCode { get; set; }
        public string TemplateNo { get; set; }
        public string RefDocumentNo { get; set; }
        public string SellerTaxNo { get; set; }
        public string SellerName { get; set; }
        public string BuyerTaxNo { get; set; }
        public string BuyerName { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal VatAmount { get; set; }
        public int StatusId { get; set; }
        public DateTime? DateDocument { get; set; }
        public DateTime DateCreated { get; set; }
        public List<JobTaskDetailItemDto> JobTaskDetailItems { get; set; }
    }
}
