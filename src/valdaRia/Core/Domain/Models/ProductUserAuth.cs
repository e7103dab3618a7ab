namespace valdaRia.Core.Domain.Models
{
    /// <summary>
    /// A user's access to a product; a different PreviusProductCode moves the access from that
    /// product to ProductCode.
    /// </summary>
    public class ProductUserAuth
    {
        public string UserId { get; set; }
        public string PreviusProductCode { get; set; }
        public string ProductCode { get; set; }
        public string SectionName { get; set; }
    }
}
