/*
 * A postal address saved for a LINE user, or for a guest before the user is known, with recipient,
 * company and tax details. ValdaRiaDbContext sets AddressId as the key, because that name is
 * neither Id nor LineLiffAddressId. Its DbSet is named LineLiffAddress, so that is the table name.
 */
namespace valdaRia.Domain.Core.Models
{
    public class LineLiffAddress
    {
        public long AddressId { get; set; }
        public string LineUserId { get; set; }
        /// <summary>
        /// Guest id the address was saved under before the LINE user was known.
        /// </summary>
        public Guid? GuId { get; set; }
        public string RecipientName { get; set; }
        public string RecipientDepartment { get; set; }
        public string MemberName { get; set; }
        public string CompanyName { get; set; }
        public string CompanyDisplayName { get; set; }
        public string TaxId { get; set; }
        public string Phone { get; set; }
        public string HouseNumber { get; set; }
        public string Alley { get; set; }
        public string Floor { get; set; }
        public string Building { get; set; }
        public string Road { get; set; }
        /// <summary>
        /// Stored as plain codes; the model configures no relationship from them to SubDistrict,
        /// District or Province.
        /// </summary>
        public string SubDistrictCode { get; set; }
        public string DistrictCode { get; set; }
        public string ProvinceCode { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string AddressType { get; set; }
        public string AdditionalInfo { get; set; }
        public bool IsPrimaryAddress { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime? DateModified { get; set; }
    }
}
