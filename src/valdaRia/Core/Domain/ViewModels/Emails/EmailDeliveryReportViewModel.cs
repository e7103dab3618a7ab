/*
 * Flattens an e-mail delivery row for reporting: the EmailDeliveryReport columns except Id and
 * SendCount, joined with the company, job order, conversation, product, template and buyer of its
 * document, and the optional e-mail template id.
 */
namespace valdaRia.Core.Domain.ViewModels.Emails
{
    public class EmailDeliveryReportViewModel
    {
        public string CompanyCode { get; set; }
        public string CompanyName { get; set; }
        public string JobOrderNo { get; set; }
        public string ConversationId { get; set; }
        public string EtaxNo { get; set; }
        public string ProductCode { get; set; }
        public string TemplateNo { get; set; }
        public string DocumentNo { get; set; }
        public string EmailAddress { get; set; }
        public int? EmailTemplateId { get; set; }
        public int StatusId { get; set; }
        public string Message { get; set; }
        public DateTime DateSent { get; set; }
        public DateTime? DateModified { get; set; }
        public DateTime? DateCompleted { get; set; }
        public string BuyerNo { get; set; }
        public string BuyerTaxNo { get; set; }
        public string BuyerName { get; set; }
    }
}
