/*
 * Carries a company's settings fields. Each property has the same name and type as a Company
 * property, so values can be copied across by name; the Company fields it leaves out are
 * CustomerCode, SubDomain, GuId, TenantId, RefClientId, HashKey, the two onboarding fields and the
 * created and modified audit fields, so this model can't carry them.
 */
namespace valdaRia.Core.Domain.ViewModels
{
    public class CreateUpdateCompanyViewModel
    {
        public string CompanyCode { get; set; }
        public string CompanyName { get; set; }
        public string CompanySymbol { get; set; }
        public string TaxId { get; set; }
        public bool? JobType { get; set; }
        public string EmailAlert { get; set; }
        public string BasePath { get; set; }
        public string WorkflowPath { get; set; }
        public string InputPath { get; set; }
        public string OutputPath { get; set; }
        public string CronGenerateBatch { get; set; }
        public string CronReturn { get; set; }
        public bool? IsAutoSendMail { get; set; }
        public bool? IsAutoSendSms { get; set; }
        public bool? IsAutoSendRd { get; set; }
        public string CronSendRd { get; set; }
        public bool? IsDocOne { get; set; }
        public bool? IsExternalSftp { get; set; }
        public string ExternalSftphost { get; set; }
        public int? ExternalSftpport { get; set; }
        public string ExternalSftpusername { get; set; }
        public string ExternalSftppassword { get; set; }
        public string ExternalSftppath { get; set; }
        public string PdfNameFormat { get; set; }
        public string XmlNameFormat { get; set; }
        public string ReportNameFormat { get; set; }
        public string RdReportNameFormat { get; set; }
        /// <summary>
        /// Hsmslot, the two zip sizes and the two DayOf counts are int?, so an unset value stays
        /// null rather than 0.
        /// </summary>
        public int? Hsmslot { get; set; }
        public int? SizeZipXml { get; set; }
        public int? SizeZipPdf { get; set; }
        public int? DayOfRecordDisplay { get; set; }
        public int? DayOfKeepFile { get; set; }
        public bool? CanEditEmail { get; set; }
        public bool? CanEditSmsTelNo { get; set; }
        public bool? IsActive { get; set; }
    }
}
