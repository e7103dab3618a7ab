namespace valdaRia.Core.Domain.Models
{
    /// <summary>
    /// How many documents of one type a company has (view dbo.vwJobTaskDetailCount).
    /// </summary>
    public class ReportJobTaskDetailCount
    {
        public string CompanyCode { get; set; }
        public string DocumentType { get; set; }
        public int TotalDocument { get; set; }
    }
}
