/*
 * Carries one product's settings as settable properties with no logic of its own: codes, output
 * flags, template and signature ids, folder paths, cron strings, auto-send flags, external SFTP
 * values, file-name formats, edit flags and template tokens.
 */
namespace valdaRia.Domain.Core.ViewModels
{
    public class ProductViewModel
    {
        /// <summary>
        /// The string properties have no initialiser, so each one is null until it is set.
        /// </summary>
        public string CompanyCode { get; set; }
        public string ProductCode { get; set; }
        public string TemplateNo { get; set; }
        public string ProductName { get; set; }
        public string CompanyProfileCode { get; set; }
        public string SubDomain { get; set; }
        /// <summary>
        /// Null counts as true.
        /// </summary>
        public bool? IsXml { get; set; }
        /// <summary>
        /// Unlike the nullable flags, these four are plain bools, so an unset value reads as false.
        /// </summary>
        public bool IsPdf { get; set; }
        public bool IsPdfa3 { get; set; }
        public bool IsSigning { get; set; }
        public bool IsPrinting { get; set; }
        public bool? IsZipXml { get; set; }
        public bool? IsZipPdf { get; set; }
        /// <summary>
        /// These ids are nullable, so null and zero stay distinct values.
        /// </summary>
        public int? SignatureAppearanceId { get; set; }
        public int? EmailTemplateId { get; set; }
        public int? SmstemplateId { get; set; }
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
        /// <summary>
        /// Null when no port is given; no default port is filled in here.
        /// </summary>
        public int? ExternalSftpport { get; set; }
        public string ExternalSftpusername { get; set; }
        public string ExternalSftppassword { get; set; }
        public string ExternalSftppath { get; set; }
        public string PdfNameFormat { get; set; }
        public string XmlNameFormat { get; set; }
        public string ReportNameFormat { get; set; }
        public string RdReportNameFormat { get; set; }
        public bool? CanEditEmail { get; set; }
        public bool? CanEditSmsTelNo { get; set; }
        /// <summary>
        /// Not initialised, so it stays null until assigned; check it before enumerating.
        /// </summary>
        public IEnumerable<TemplateTokenItem> TemplateTokens { get; set; }
    }
}
