/*
 * Holds one buyer of a company: its tax id and scheme, name, e-mail, phone, language and an
 * address split into building, number, alley, village, street and area codes. CompanyCode points
 * to the company and CompanyProfile to one of its profiles by code.
 */
namespace valdaRia.Domain.Core.Models
{
    public class Customer
    {
        public int Id { get; set; }
        public string CompanyCode { get; set; }
        public string TaxId { get; set; }
        public string TaxIdSchemeId { get; set; }
        /// <summary>
        /// Code of the company profile the customer belongs to.
        /// </summary>
        public string CompanyProfile { get; set; }
        public string CustomerName { get; set; }
        public string EmailAddress { get; set; }
        public string BuildingName { get; set; }
        public string BuildingNumber { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Alley { get; set; }
        public string Village { get; set; }
        public string VillageNumber { get; set; }
        public string Street { get; set; }
        /// <summary>
        /// These three are codes, not names; District maps a DistrictCode to its name and province.
        /// </summary>
        public string SubDistrictCode { get; set; }
        public string DistrictCode { get; set; }
        public string ProvinceCode { get; set; }
        public string PostCode { get; set; }
        public string CountryCode { get; set; }
        public string PhoneNumber { get; set; }
        public string LanguageCode { get; set; }
    }
}
