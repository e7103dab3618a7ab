/*
 * The number of transactions counted for one company between DateStart and DateEnd. With no DbSet,
 * its table name is the class name.
 */
namespace valdaRia.Domain.Core.Models
{
    public class TransactionCalculateHistories
    {
        public int Id { get; set; }
        public string CompanyCode { get; set; }
        public DateTime DateStart { get; set; }
        public DateTime DateEnd { get; set; }
        public int TransactionQty { get; set; }
    }
}
