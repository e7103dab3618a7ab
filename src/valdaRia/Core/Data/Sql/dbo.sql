-- ==== i7 ====
-- The views and the table-valued and scalar functions the repositories read. Rules they share:
-- a report counts a document once it is completed (JobTaskDetails.StatusId 9999, as the document-type
-- dropdown and the transaction counts do); a company code or keyword of NULL or '' means any company or
-- no keyword, and a NULL date bound means no bound; the Keyword column joins the row's searchable text.

-- The VAT totals of each job order over its completed documents.
CREATE VIEW dbo.vwReportVats
AS
SELECT j.CompanyCode, j.JobOrderNo, MIN(j.DateCreated) AS DateCreated, COUNT(1) AS TotalDocument,
       SUM(d.TotalAmount) AS TotalAmount, SUM(d.VatAmount) AS VatAmount
FROM dbo.JobTasks j
JOIN dbo.JobTaskDetails d ON d.EtaxNo = j.EtaxNo
WHERE d.StatusId = 9999
GROUP BY j.CompanyCode, j.JobOrderNo
GO

-- One completed document with its buyer and amounts.
CREATE VIEW dbo.vwReportTax
AS
SELECT d.CompanyCode, d.EtaxNo, d.DocumentNo, d.DocumentType, d.DateDocument, d.BuyerTaxNo, d.BuyerName,
       d.TotalAmount, d.VatAmount
FROM dbo.JobTaskDetails d
WHERE d.StatusId = 9999
GO

-- Each document with the number of its history rows.
CREATE VIEW dbo.vwJobTaskDetailHistory
AS
SELECT d.EtaxNo AS ETaxNo, d.DocumentNo, d.CompanyCode, d.DocumentType, d.StatusId, d.DateCreated,
       (SELECT COUNT(1) FROM dbo.JobTaskDetailHistory h WHERE h.EtaxNo = d.EtaxNo AND h.DocumentNo = d.DocumentNo) AS HistoryCount
FROM dbo.JobTaskDetails d
GO

-- The completed documents of each company by type.
CREATE VIEW dbo.vwJobTaskDetailCount
AS
SELECT d.CompanyCode, d.DocumentType, COUNT(1) AS TotalDocument
FROM dbo.JobTaskDetails d
WHERE d.StatusId = 9999
GROUP BY d.CompanyCode, d.DocumentType
GO

-- Each e-mail sent for a document, with its job, product template and buyer.
CREATE VIEW dbo.vwEmailDeliveryReports
AS
SELECT d.CompanyCode, j.JobOrderNo, d.ConversationId, e.EtaxNo, d.ProductCode, d.TemplateNo, e.DocumentNo,
       e.EmailAddress,
       (SELECT MAX(p.EmailTemplateId) FROM dbo.products p
        WHERE p.CompanyCode = d.CompanyCode AND p.ProductCode = d.ProductCode AND p.TemplateNo = d.TemplateNo) AS EmailTemplateId,
       e.StatusId, e.Message, e.DateSent, e.DateModified, e.DateCompleted, d.BuyerNo, d.BuyerTaxNo, d.BuyerName
FROM dbo.EmailDeliveryReports e
JOIN dbo.JobTaskDetails d ON d.EtaxNo = e.EtaxNo AND d.DocumentNo = e.DocumentNo
LEFT JOIN dbo.JobTasks j ON j.EtaxNo = e.EtaxNo
GO

-- The completed documents of each product and template on each document date.
CREATE VIEW dbo.vwReportDateDocuments
AS
SELECT d.CompanyCode, d.ProductCode, d.TemplateNo, d.DateDocument, COUNT(1) AS TotalDocument
FROM dbo.JobTaskDetails d
WHERE d.StatusId = 9999 AND d.DateDocument IS NOT NULL
GROUP BY d.CompanyCode, d.ProductCode, d.TemplateNo, d.DateDocument
GO

-- The documents of one job created from @dateLimit on. A delivery status is 0 before any delivery; the
-- XML and PDF statuses are the document's status when its product makes that output (WorkingFlag 1, 2),
-- else 0.
CREATE FUNCTION dbo.TvfJobTaskDetails(@eTaxNo nvarchar(50), @companyCode nvarchar(50), @dateLimit datetime2, @keyword nvarchar(200))
RETURNS TABLE
AS
RETURN
(
    SELECT t.DocumentNo, t.EtaxNo, t.CompanyCode, t.DocumentType, t.DateDocument, t.StatusId,
           ISNULL(t.RdstatusId, 0) AS TransferRdStatus, ISNULL(t.SmsstatusId, 0) AS SmsDeliveryStatus,
           ISNULL(t.EmailStatusId, 0) AS EmailDeliveryStatus,
           CASE WHEN (t.WorkingFlag & 1) = 1 THEN t.StatusId ELSE 0 END AS XmlStatus,
           CASE WHEN (t.WorkingFlag & 2) = 2 THEN t.StatusId ELSE 0 END AS PdfStatus,
           t.Keyword
    FROM (SELECT d.*, CONCAT(d.DocumentNo, ' ', d.EtaxNo, ' ', d.BuyerName, ' ', d.EmailAddress1, ' ', d.SmstelNo) AS Keyword,
                 (SELECT MAX(p.WorkingFlag) FROM dbo.products p
                  WHERE p.CompanyCode = d.CompanyCode AND p.ProductCode = d.ProductCode AND p.TemplateNo = d.TemplateNo) AS WorkingFlag
          FROM dbo.JobTaskDetails d
          WHERE d.EtaxNo = @eTaxNo
            AND (ISNULL(@companyCode, '') = '' OR d.CompanyCode = @companyCode)
            AND (@dateLimit IS NULL OR d.DateCreated >= @dateLimit)) t
    WHERE ISNULL(@keyword, '') = '' OR t.Keyword LIKE '%' + @keyword + '%'
)
GO

-- The jobs created from @dateLimit on, with how many documents each has and how many are completed.
CREATE FUNCTION dbo.JobTaskSummary(@companyCode nvarchar(50), @keyword nvarchar(200), @dateLimit datetime2)
RETURNS TABLE
AS
RETURN
(
    SELECT t.*
    FROM (SELECT j.EtaxNo AS ETaxNo, j.JobOrderNo, j.CompanyCode, j.StatusId, j.DateCreated, j.DateRegenerated,
                 (SELECT COUNT(1) FROM dbo.JobTaskDetails d WHERE d.EtaxNo = j.EtaxNo) AS TotalDocument,
                 (SELECT COUNT(1) FROM dbo.JobTaskDetails d WHERE d.EtaxNo = j.EtaxNo AND d.StatusId = 9999) AS CompletedDocument,
                 CONCAT(j.EtaxNo, ' ', j.JobOrderNo, ' ', j.CompanyCode) AS Keyword
          FROM dbo.JobTasks j
          WHERE (ISNULL(@companyCode, '') = '' OR j.CompanyCode = @companyCode)
            AND (@dateLimit IS NULL OR j.DateCreated >= @dateLimit)) t
    WHERE ISNULL(@keyword, '') = '' OR t.Keyword LIKE '%' + @keyword + '%'
)
GO

-- The e-mails sent from @dateLimit to @dateEnd. StatusGroup: 3 cancel (the "other" status 9999, or a
-- cancelled document), 1 success (2002), 0 queuing (below 2002), 2 error (the rest, e.g. 2003 blacklist).
CREATE FUNCTION dbo.EmailReportSummary(@companyCode nvarchar(50), @keyword nvarchar(200), @dateLimit datetime2, @dateEnd datetime2)
RETURNS TABLE
AS
RETURN
(
    SELECT t.*
    FROM (SELECT e.DocumentNo, e.EtaxNo, d.CompanyCode, d.ProductCode, d.DocumentType, e.EmailAddress, e.StatusId,
                 CASE WHEN e.StatusId = 9999 OR (d.StatusId >= 9100 AND d.StatusId <> 9999) THEN 3
                      WHEN e.StatusId = 2002 THEN 1 WHEN e.StatusId < 2002 THEN 0 ELSE 2 END AS StatusGroup,
                 e.Message, e.DateSent AS DateStart,
                 CONCAT(e.DocumentNo, ' ', e.EtaxNo, ' ', e.EmailAddress) AS Keyword
          FROM dbo.EmailDeliveryReports e
          JOIN dbo.JobTaskDetails d ON d.EtaxNo = e.EtaxNo AND d.DocumentNo = e.DocumentNo
          WHERE (ISNULL(@companyCode, '') = '' OR d.CompanyCode = @companyCode)
            AND (@dateLimit IS NULL OR e.DateSent >= @dateLimit)
            AND (@dateEnd IS NULL OR e.DateSent <= @dateEnd)) t
    WHERE ISNULL(@keyword, '') = '' OR t.Keyword LIKE '%' + @keyword + '%'
)
GO

-- The SMS sent from @dateLimit to @dateEnd, grouped as EmailReportSummary groups e-mails.
CREATE FUNCTION dbo.SmsReportSummary(@companyCode nvarchar(50), @keyword nvarchar(200), @dateLimit datetime2, @dateEnd datetime2)
RETURNS TABLE
AS
RETURN
(
    SELECT t.*
    FROM (SELECT s.DocumentNo, s.EtaxNo, s.CompanyCode, s.ProductCode, d.DocumentType, s.SmstelNo, s.StatusId,
                 CASE WHEN s.StatusId = 9999 OR (d.StatusId >= 9100 AND d.StatusId <> 9999) THEN 3
                      WHEN s.StatusId = 2002 THEN 1 WHEN s.StatusId < 2002 THEN 0 ELSE 2 END AS StatusGroup,
                 s.DateSent AS DateStart,
                 CONCAT(s.DocumentNo, ' ', s.EtaxNo, ' ', s.SmstelNo) AS Keyword
          FROM dbo.SmsdeliveryReports s
          LEFT JOIN dbo.JobTaskDetails d ON d.EtaxNo = s.EtaxNo AND d.DocumentNo = s.DocumentNo
          WHERE (ISNULL(@companyCode, '') = '' OR s.CompanyCode = @companyCode)
            AND (@dateLimit IS NULL OR s.DateSent >= @dateLimit)
            AND (@dateEnd IS NULL OR s.DateSent <= @dateEnd)) t
    WHERE ISNULL(@keyword, '') = '' OR t.Keyword LIKE '%' + @keyword + '%'
)
GO

-- The documents that have an RD status: started when the first RD delivery report of their conversation
-- was written, processed when the last one last changed, issued on the document date.
CREATE FUNCTION dbo.TransferDeliveryReport(@companyCode nvarchar(50))
RETURNS TABLE
AS
RETURN
(
    SELECT d.DocumentNo, d.DocumentType, j.JobOrderNo, d.ConversationId, N'Service Provider' AS Channel,
           d.RdstatusId AS StatusId,
           (SELECT MIN(r.DateCreated) FROM dbo.RdDeliveryReport r WHERE r.ConversationId = d.ConversationId) AS DateStarted,
           d.DateDocument AS DateIssued,
           (SELECT MAX(ISNULL(r.DateModified, r.DateCreated)) FROM dbo.RdDeliveryReport r WHERE r.ConversationId = d.ConversationId) AS DateProcessed
    FROM dbo.JobTaskDetails d
    LEFT JOIN dbo.JobTasks j ON j.EtaxNo = d.EtaxNo
    WHERE d.RdstatusId IS NOT NULL
      AND (ISNULL(@companyCode, '') = '' OR d.CompanyCode = @companyCode)
)
GO

-- TransferDeliveryReport within the days @dateFrom to @dateTo of DateProcessed, or of DateIssued when
-- @byDateIssued is 1.
CREATE FUNCTION dbo.TransferDeliveryReport2(@companyCode nvarchar(50), @dateFrom date, @dateTo date, @byDateIssued bit)
RETURNS TABLE
AS
RETURN
(
    SELECT t.*
    FROM dbo.TransferDeliveryReport(@companyCode) t
    WHERE CASE WHEN @byDateIssued = 1 THEN t.DateIssued ELSE t.DateProcessed END >= @dateFrom
      AND CASE WHEN @byDateIssued = 1 THEN t.DateIssued ELSE t.DateProcessed END < DATEADD(day, 1, @dateTo)
)
GO

-- Each company with its products and completed documents.
CREATE FUNCTION dbo.CompanySummary(@keyword nvarchar(200))
RETURNS TABLE
AS
RETURN
(
    SELECT t.*
    FROM (SELECT c.CompanyCode, c.CompanyName, c.TaxId, c.IsActive, c.DateCreated,
                 (SELECT COUNT(1) FROM dbo.products p WHERE p.CompanyCode = c.CompanyCode) AS TotalProduct,
                 (SELECT COUNT(1) FROM dbo.JobTaskDetails d WHERE d.CompanyCode = c.CompanyCode AND d.StatusId = 9999) AS TotalDocument,
                 CONCAT(c.CompanyCode, ' ', c.CompanyName, ' ', c.TaxId) AS Keyword
          FROM dbo.Companies c) t
    WHERE ISNULL(@keyword, '') = '' OR t.Keyword LIKE '%' + @keyword + '%'
)
GO

-- The completed documents of one job order (the rows behind its vwReportVats line).
CREATE FUNCTION dbo.ReportVatDetails(@companyCode nvarchar(50), @jobOrderNo nvarchar(50))
RETURNS TABLE
AS
RETURN
(
    SELECT d.DocumentNo, j.JobOrderNo, d.DocumentType, d.DateDocument, d.TotalAmount, d.VatAmount
    FROM dbo.JobTasks j
    JOIN dbo.JobTaskDetails d ON d.EtaxNo = j.EtaxNo
    WHERE d.StatusId = 9999 AND j.JobOrderNo = @jobOrderNo
      AND (ISNULL(@companyCode, '') = '' OR j.CompanyCode = @companyCode)
)
GO

-- The completed documents of the jobs created on the day @dateCycle (the days of vwReportVats).
CREATE FUNCTION dbo.ReportDailyJobDetails(@companyCode nvarchar(50), @dateCycle date)
RETURNS TABLE
AS
RETURN
(
    SELECT d.DocumentNo, j.JobOrderNo, d.DocumentType, d.DateDocument, d.TotalAmount, d.VatAmount
    FROM dbo.JobTasks j
    JOIN dbo.JobTaskDetails d ON d.EtaxNo = j.EtaxNo
    WHERE d.StatusId = 9999 AND j.DateCreated >= @dateCycle AND j.DateCreated < DATEADD(day, 1, @dateCycle)
      AND (ISNULL(@companyCode, '') = '' OR j.CompanyCode = @companyCode)
)
GO

-- The oldest day a company's lists show: today less the company's DayOfRecordDisplay days, 45 when it
-- has none (as the repository's default).
CREATE FUNCTION dbo.GetCompanyDayRecordDisplayLimit(@companyCode nvarchar(50))
RETURNS datetime
AS
BEGIN
    RETURN (DATEADD(day, -ISNULL((SELECT c.DayOfRecordDisplay FROM dbo.Companies c WHERE c.CompanyCode = @companyCode), 45),
                    CONVERT(date, GETDATE())))
END
GO
