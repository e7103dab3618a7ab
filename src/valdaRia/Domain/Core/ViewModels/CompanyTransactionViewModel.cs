namespace valdaRia.Domain.Core.ViewModels
{
    /// <summary>
    /// Delivered-job counts of one company. Jobs sent both ways count toward EmailQty and SmsQty.
    /// </summary>
    public class CompanyTransactionViewModel
    {
        public string CompanyCode { get; set; }
        public int JobQty { get; set; }
        public int EmailQty { get; set; }
        public int SmsQty { get; set; }
    }
}
