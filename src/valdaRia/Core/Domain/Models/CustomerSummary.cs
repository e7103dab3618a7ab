namespace valdaRia.Core.Domain.Models
{
    /// <summary>
    /// A row of the customer grid (procedure DataGrid_Customer).
    /// </summary>
    public class CustomerSummary
    {
        public string TaxId { get; set; }
        public string TaxIdSchemeId { get; set; }
        public string CustomerName { get; set; }
        public string EmailAddress { get; set; }
        public string PhoneNumber { get; set; }
    }
}
