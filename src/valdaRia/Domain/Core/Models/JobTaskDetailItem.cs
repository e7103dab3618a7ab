/*
 * One line of a job document: sequence, item name, quantity, unit price and amount, each decimal
 * stored as decimal(18,2).
 */
namespace valdaRia.Domain.Core.Models
{
    public class JobTaskDetailItem
    {
        public int Id { get; set; }
        /// <summary>
        /// Spelled ETaxNo here; together with DocumentNo it is the foreign key to JobTaskDetail's
        /// EtaxNo and DocumentNo.
        /// </summary>
        public string ETaxNo { get; set; }
        public string DocumentNo { get; set; }
        public string CompanyCode { get; set; }
        public int Sequence { get; set; }
        public string ItemName { get; set; }
        public decimal Quantity { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal Amount { get; set; }
    }
}
