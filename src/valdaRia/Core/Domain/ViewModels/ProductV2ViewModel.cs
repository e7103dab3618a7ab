/*
 * Holds one product row as flat properties, with no behaviour.
 */
namespace valdaRia.Core.Domain.ViewModels
{
    /// <summary>
    /// Grid row of a product, read from dbo.products.
    /// </summary>
    public class ProductV2ViewModel
    {
        public string CompanyCode { get; set; }
        public string ProductCode { get; set; }
        public string TemplateNo { get; set; }
        public string ProductName { get; set; }
        public string CompanyProfileCode { get; set; }
        public string SubDomain { get; set; }
        public int WorkingFlag { get; set; }
        /// <summary>
        /// EmailTemplateId and SmstemplateId are nullable, so a product can have neither template
        /// set.
        /// </summary>
        public int? EmailTemplateId { get; set; }
        public int? SmstemplateId { get; set; }
        public bool? IsActive { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime? DateModified { get; set; }
    }
}
