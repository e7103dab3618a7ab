/*
 * One SMS sent for a job document. It holds the identifiers of the document and of its product and
 * template, the phone number, a delivery status, a message and the time sent.
 */
namespace valdaRia.Domain.Core.Models
{
    public class SmsdeliveryReport
    {
        public int Id { get; set; }
        public string EtaxNo { get; set; }
        public string CompanyCode { get; set; }
        public string ProductCode { get; set; }
        public string TemplateNo { get; set; }
        public string DocumentNo { get; set; }
        public string SmstelNo { get; set; }
        /// <summary>
        /// A DeliveryStatus value.
        /// </summary>
        public int StatusId { get; set; }
        public string Message { get; set; }
        public DateTime DateSent { get; set; }
    }
}
