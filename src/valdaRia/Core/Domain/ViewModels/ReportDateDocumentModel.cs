using System;

namespace valdaRia.Core.Domain.ViewModels
{
    /// <summary>
    /// A row of the report grid (procedure DataGrid_Report): the documents of one product,
    /// template and type on one document date.
    /// </summary>
    public class ReportDateDocumentModel
    {
        public string CompanyCode { get; set; }
        public string ProductCode { get; set; }
        public string TemplateNo { get; set; }
        public string DocumentType { get; set; }
        public DateTime DateDocument { get; set; }
        public int TotalDocument { get; set; }
    }
}
