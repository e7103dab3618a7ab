/*
 * Stores one profile of a company: tax id and branch number, local and English names, address
 * parts, contact numbers, theme and logo, custom domain and sender settings, SMS and PDF-password
 * flags, automatic RD sending settings, certificate-request state and audit fields.
 * CompanyProfileId is the key CertificateDetail uses, while Customer.CompanyProfile and
 * D365IntegrationScenario.CompanyProfileCode hold a profile code string, not this id.
 */
namespace valdaRia.Domain.Core.Models
{
    public class CompanyProfile
    {
        public int CompanyProfileId { get; set; }
        public string CompanyCode { get; set; }
        /// <summary>
        /// The parent company's Company.GuId.
        /// </summary>
        public Guid TenantId { get; set; }
        public string TaxId { get; set; }
        /// <summary>
        /// Called BranchCode in CompanyProfileViewModel.
        /// </summary>
        public string BranchNo { get; set; }
        public string CompanyName { get; set; }
        public string CompanyNameEn { get; set; }
        public string BuildingName { get; set; }
        public string BuildingNumber { get; set; }
        /// <summary>
        /// Only Address1 has an English counterpart; CompanyProfileViewModel carries a single
        /// Address and AddressEn.
        /// </summary>
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address1En { get; set; }
        public string Alley { get; set; }
        public string Village { get; set; }
        public string VillageNumber { get; set; }
        public string Street { get; set; }
        public string SubDistrictCode { get; set; }
        public string DistrictCode { get; set; }
        public string ProvinceCode { get; set; }
        public string PostCode { get; set; }
        public string CountryCode { get; set; }
        public string PhoneNumber { get; set; }
        public string FaxNumber { get; set; }
        public string ThemeColor { get; set; }
        public string LogoFileName { get; set; }
        public string LineLiff { get; set; }
        public string CustomDomain { get; set; }
        public bool? IsActiveCustomDomain { get; set; }
        public string CustomName { get; set; }
        public string CustomSenderName { get; set; }
        public string ReplyEmail { get; set; }
        public bool? IsUseCustomTemplate { get; set; }
        /// <summary>
        /// Plain bool here but bool? in CompanyProfileViewModel.
        /// </summary>
        public bool IsSendSms { get; set; }
        public bool IsSendPdfPassword { get; set; }
        /// <summary>
        /// An AutoSendRdType value.
        /// </summary>
        public int? AutoSendRdType { get; set; }
        public int? AutoSendRdCustomDay { get; set; }
        /// <summary>
        /// IsCerRequest and DateCerRequest are separate columns; CompanyProfileViewModel carries
        /// only the date.
        /// </summary>
        public bool IsCerRequest { get; set; }
        public DateTime? DateCerRequest { get; set; }
        public bool IsActive { get; set; }
        public DateTime DateCreated { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? DateModified { get; set; }
        public string ModifiedBy { get; set; }
    }
}
