namespace valdaRia.Domain.Core.Models
{
    public class ApiKey
    {
        public int Id { get; set; }
        public string CompanyCode { get; set; }
        /// <summary>
        /// Hash of the key; the raw token is never stored.
        /// </summary>
        public string HashedKey { get; set; }
        public bool? IsActive { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
