using System;

namespace valdaRia.Core.Domain.Models
{
    /// <summary>
    /// A document of one product and template in a date window (procedure DataGrid_DailyReport).
    /// </summary>
    public class ReportJobTaskDaily
    {
        public string EtaxNo { get; set; }
        public string DocumentNo { get; set; }
        public string DocumentType { get; set; }
        public string ProductCode { get; set; }
        public string TemplateNo { get; set; }
        public int StatusId { get; set; }
        public DateTime? DateDocument { get; set; }
    }
}
