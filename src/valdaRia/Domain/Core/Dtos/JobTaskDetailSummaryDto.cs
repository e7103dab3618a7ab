using System;

namespace valdaRia.Domain.Core.Dtos
{
    /// <summary>
    /// A document row of the document-jobs grid (procedure DataGrid_DocumentJobs). Its properties
    /// are JobTaskDetails columns, so the dropdown queries over that table can filter and sort on them.
    /// </summary>
    public class JobTaskDetailSummaryDto
    {
        public string DocumentNo { get; set; }
        public string EtaxNo { get; set; }
        public string DocumentType { get; set; }
        public string SellerTaxNo { get; set; }
        public string SellerName { get; set; }
        public string CreatedBy { get; set; }
        public int StatusId { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime? DateDocument { get; set; }
    }
}
