/*
 * Carries a company profile's editable fields between a form and the stored CompanyProfile. Most
 * properties share a name and type with CompanyProfile, but several do not: BranchCode against
 * BranchNo, Address and AddressEn against Address1 and Address1En, ImageFile against LogoFileName,
 * SendRdType against the int AutoSendRdType, and the nullable IsSendSms and IsSendPdfPassword
 * against plain bool.
 */
using valdaRia.Core.Domain.Models.Enums;

namespace valdaRia.Core.Domain.ViewModels
{
    public class CompanyProfileViewModel
    {
        public int CompanyProfileId { get; set; }
        public string CompanyCode { get; set; }
        public Guid TenantId { get; set; }
        public string TaxId { get; set; }
        public string BranchCode { get; set; }
        public string CompanyName { get; set; }
        public string CompanyNameEn { get; set; }
        public string BuildingName { get; set; }
        public string BuildingNumber { get; set; }
        public string Address { get; set; }
        public string AddressEn { get; set; }
        public string Alley { get; set; }
        public string Village { get; set; }
        public string VillageNumber { get; set; }
        public string Street { get; set; }
        public string SubDistrictCode { get; set; }
        public string DistrictCode { get; set; }
        public string ProvinceCode { get; set; }
        public string PostCode { get; set; }
        public string PhoneNumber { get; set; }
        public string FaxNumber { get; set; }
        public string ThemeColor { get; set; }
        /// <summary>
        /// The logo; null keeps the stored one.
        /// </summary>
        public UploadFile ImageFile { get; set; }
        public string? CustomSenderName { get; set; }
        public string ReplyEmail { get; set; }
        public bool? IsUseCustomTemplate { get; set; }
        /// <summary>
        /// These two are bool? here but bool on CompanyProfile, so a null has to become true or
        /// false before it is stored there.
        /// </summary>
        public bool? IsSendSms { get; set; }
        public bool? IsSendPdfPassword { get; set; }
        /// <summary>
        /// Stored on CompanyProfile as the enum's int value.
        /// </summary>
        public AutoSendRdType? SendRdType { get; set; }
        /// <summary>
        /// Days after the document for AutoSendRdType.Custom.
        /// </summary>
        public int? SendRdCustomDay { get; set; }
        public DateTime? DateCerRequest { get; set; }
    }
}
