/*
 * A company's product and template, with output, signing, delivery, scheduling, file-path, naming
 * and external SFTP settings. ValdaRiaDbContext maps it to the table products, and Id is its key
 * by convention.
 */
namespace valdaRia.Domain.Core.Models
{
    public class Product
    {
        public int Id { get; set; }
        public string CompanyCode { get; set; }
        public string ProductCode { get; set; }
        public string TemplateNo { get; set; }
        public string ProductName { get; set; }
        public string CompanyProfileCode { get; set; }
        public string SubDomain { get; set; }
        /// <summary>
        /// Output bit flags: 1 XML, 2 PDF, 4 PDF/A-3, 8 signing, 16 printing.
        /// </summary>
        public int WorkingFlag { get; set; }
        public bool IsSigning { get; set; }
        /// <summary>
        /// The bool? settings can be null, which is neither true nor false, so each reader must
        /// choose what a null means.
        /// </summary>
        public bool? IsZipXml { get; set; }
        public bool? IsZipPdf { get; set; }
        /// <summary>
        /// These nullable ids have no relationship configured in ValdaRiaDbContext, so nothing in
        /// the model checks them against their tables.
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
        public bool? IsActive { get; set; }
        public DateTime DateCreated { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? DateModified { get; set; }
        public string ModifiedBy { get; set; }
    }
}
