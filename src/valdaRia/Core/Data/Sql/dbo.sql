-- The conversation ids handed out by Conversation_Add: one row per id, numbered per environment, mode and tax id.
CREATE TABLE [dbo].[Conversations] (
    [ConversationId] NVARCHAR(50) NOT NULL PRIMARY KEY,
    [Env] NVARCHAR(128) NOT NULL,
    [Mode] NVARCHAR(1) NOT NULL,
    [TaxId] NVARCHAR(13) NOT NULL,
    [Number] INT NOT NULL,
    [DateCreated] DATETIME2 NOT NULL,
    CONSTRAINT [UQ_Conversations_Number] UNIQUE ([Env], [Mode], [TaxId], [Number])
)
GO
-- A new conversation id on each call: <Env>-<Mode>-<TaxId>-<next number for the three>, recorded so it is never handed out again.
CREATE PROCEDURE [dbo].[Conversation_Add]
    @Env NVARCHAR(128),
    @Mode NVARCHAR(1),
    @TaxId NVARCHAR(13),
    @ConversationId NVARCHAR(50) OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Number INT;
    SELECT @Number = ISNULL(MAX([Number]), 0) + 1 FROM [dbo].[Conversations] WHERE [Env] = @Env AND [Mode] = @Mode AND [TaxId] = @TaxId;
    SET @ConversationId = CONCAT(@Env, N'-', @Mode, N'-', @TaxId, N'-', @Number);
    INSERT INTO [dbo].[Conversations] ([ConversationId], [Env], [Mode], [TaxId], [Number], [DateCreated])
    VALUES (@ConversationId, @Env, @Mode, @TaxId, @Number, GETDATE());
END
GO

-- The stored procedures of the grids, dashboards and reports, with the functions they share.
-- Grids: @Page is 0-based, a @PageSize of 0 or less (or int.MaxValue) returns every row; @SortBy is the grid's
-- camelCase field and @SortOrder 'asc' or 'desc'; the page rows come first, then the total. A comma-joined filter
-- matches any listed value; a NULL or '' parameter does not filter. A `date` bound covers its whole day.
-- Statuses (JobStatus): below 2000 pending, 2000-9099 failed, 9100-9998 cancelled, 9999 completed.
GO
-- E-mail / SMS status group: 0 queuing, 1 success, 2 error, 3 cancel (the "other" 9999, or the document cancelled).
CREATE FUNCTION [dbo].[DeliveryStatusGroup](@StatusId int, @DocumentStatusId int)
RETURNS int
AS
BEGIN
    RETURN (CASE WHEN @StatusId = 9999 OR (@DocumentStatusId >= 9100 AND @DocumentStatusId <> 9999) THEN 3
                 WHEN @StatusId = 2002 THEN 1
                 WHEN @StatusId < 2002 THEN 0
                 ELSE 2 END)
END
GO
-- RD status group: 1 success (4003, 9999), 2 rejected (the send errors), 3 cancel (the document cancelled),
-- 4 pending (awaiting issue, 4000, and any other code), 5 scheduled (signed, awaiting sending: 4001, 4002).
CREATE FUNCTION [dbo].[RdStatusGroup](@RdStatusId int, @DocumentStatusId int)
RETURNS int
AS
BEGIN
    RETURN (CASE WHEN @DocumentStatusId >= 9100 AND @DocumentStatusId <> 9999 THEN 3
                 WHEN @RdStatusId IN (4003, 9999) THEN 1
                 WHEN @RdStatusId IN (4004, 4008, 4009, 9401, 9990) OR @RdStatusId BETWEEN 9100 AND 9107
                      OR @RdStatusId BETWEEN 9201 AND 9204 THEN 2
                 WHEN @RdStatusId IN (4001, 4002) THEN 5
                 ELSE 4 END)
END
GO
CREATE FUNCTION [dbo].[DataGrid_EmailRows](@CompanyCode nvarchar(50), @ProductFilter nvarchar(max), @TypeFilter nvarchar(max),
    @StatusFilter nvarchar(max), @DateStart date, @DateEnd date, @Keyword nvarchar(200))
RETURNS TABLE
AS
RETURN (
    SELECT x.* FROM (
        SELECT d.DocumentNo, d.EtaxNo, d.CompanyCode, d.ProductCode, d.DocumentType, r.EmailAddress, r.StatusId,
               [dbo].[DeliveryStatusGroup](r.StatusId, d.StatusId) AS StatusGroup, r.Message, r.DateSent AS DateStart,
               CONCAT(d.DocumentNo, ' ', d.EtaxNo, ' ', r.EmailAddress) AS Keyword
        FROM [dbo].[EmailDeliveryReports] r
        JOIN [dbo].[JobTaskDetails] d ON d.EtaxNo = r.EtaxNo AND d.DocumentNo = r.DocumentNo
        WHERE (ISNULL(@CompanyCode, '') = '' OR d.CompanyCode = @CompanyCode)
          AND (@DateStart IS NULL OR r.DateSent >= @DateStart)
          AND (@DateEnd IS NULL OR r.DateSent < DATEADD(DAY, 1, @DateEnd))
    ) x
    WHERE (ISNULL(@ProductFilter, '') = '' OR CONCAT(',', @ProductFilter, ',') LIKE CONCAT('%,', x.ProductCode, ',%'))
      AND (ISNULL(@TypeFilter, '') = '' OR CONCAT(',', @TypeFilter, ',') LIKE CONCAT('%,', x.DocumentType, ',%'))
      AND (ISNULL(@StatusFilter, '') = '' OR CONCAT(',', @StatusFilter, ',') LIKE CONCAT('%,', x.StatusGroup, ',%'))
      AND (ISNULL(@Keyword, '') = '' OR x.Keyword LIKE '%' + @Keyword + '%')
)
GO
CREATE PROCEDURE [dbo].[DataGrid_Email]
    @CompanyCode nvarchar(50) = NULL,
    @Page int = 0,
    @PageSize int = 0,
    @SortBy nvarchar(50) = NULL,
    @SortOrder nvarchar(10) = NULL,
    @ProductFilter nvarchar(max) = NULL,
    @TypeFilter nvarchar(max) = NULL,
    @StatusFilter nvarchar(max) = NULL,
    @DateStart date = NULL,
    @DateEnd date = NULL,
    @Keyword nvarchar(200) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Size int = CASE WHEN @PageSize > 0 THEN @PageSize ELSE 2147483647 END;
    DECLARE @Offset bigint = CAST(CASE WHEN @Page > 0 THEN @Page ELSE 0 END AS bigint) * @Size;
    DECLARE @Sort nvarchar(50) = LOWER(@SortBy);
    DECLARE @Desc bit = CASE WHEN LOWER(@SortOrder) = 'desc' THEN 1 ELSE 0 END;

    SELECT * FROM [dbo].[DataGrid_EmailRows](@CompanyCode, @ProductFilter, @TypeFilter, @StatusFilter, @DateStart, @DateEnd, @Keyword) x
    ORDER BY
        CASE WHEN @Desc = 0 THEN CASE @Sort WHEN 'documentno' THEN x.DocumentNo WHEN 'etaxno' THEN x.EtaxNo WHEN 'companycode' THEN x.CompanyCode
            WHEN 'productcode' THEN x.ProductCode WHEN 'documenttype' THEN x.DocumentType WHEN 'emailaddress' THEN x.EmailAddress
            WHEN 'message' THEN x.Message WHEN 'keyword' THEN x.Keyword END END ASC,
        CASE WHEN @Desc = 1 THEN CASE @Sort WHEN 'documentno' THEN x.DocumentNo WHEN 'etaxno' THEN x.EtaxNo WHEN 'companycode' THEN x.CompanyCode
            WHEN 'productcode' THEN x.ProductCode WHEN 'documenttype' THEN x.DocumentType WHEN 'emailaddress' THEN x.EmailAddress
            WHEN 'message' THEN x.Message WHEN 'keyword' THEN x.Keyword END END DESC,
        CASE WHEN @Desc = 0 THEN CASE @Sort WHEN 'statusid' THEN x.StatusId WHEN 'statusgroup' THEN x.StatusGroup END END ASC,
        CASE WHEN @Desc = 1 THEN CASE @Sort WHEN 'statusid' THEN x.StatusId WHEN 'statusgroup' THEN x.StatusGroup END END DESC,
        CASE WHEN @Desc = 0 AND @Sort = 'datestart' THEN x.DateStart END ASC,
        x.DateStart DESC, x.DocumentNo, x.EmailAddress
    OFFSET @Offset ROWS FETCH NEXT @Size ROWS ONLY;

    SELECT COUNT(1) AS Total FROM [dbo].[DataGrid_EmailRows](@CompanyCode, @ProductFilter, @TypeFilter, @StatusFilter, @DateStart, @DateEnd, @Keyword);
END
GO
CREATE FUNCTION [dbo].[DataGrid_SmsRows](@CompanyCode nvarchar(50), @ProductFilter nvarchar(max), @TypeFilter nvarchar(max),
    @StatusFilter nvarchar(max), @DateStart date, @DateEnd date, @Keyword nvarchar(200))
RETURNS TABLE
AS
RETURN (
    SELECT x.* FROM (
        SELECT s.DocumentNo, s.EtaxNo, s.CompanyCode, s.ProductCode, d.DocumentType, s.SmstelNo, s.StatusId,
               [dbo].[DeliveryStatusGroup](s.StatusId, d.StatusId) AS StatusGroup, s.DateSent AS DateStart,
               CONCAT(s.DocumentNo, ' ', s.EtaxNo, ' ', s.SmstelNo) AS Keyword
        FROM [dbo].[SmsdeliveryReports] s
        LEFT JOIN [dbo].[JobTaskDetails] d ON d.EtaxNo = s.EtaxNo AND d.DocumentNo = s.DocumentNo
        WHERE (ISNULL(@CompanyCode, '') = '' OR s.CompanyCode = @CompanyCode)
          AND (@DateStart IS NULL OR s.DateSent >= @DateStart)
          AND (@DateEnd IS NULL OR s.DateSent < DATEADD(DAY, 1, @DateEnd))
    ) x
    WHERE (ISNULL(@ProductFilter, '') = '' OR CONCAT(',', @ProductFilter, ',') LIKE CONCAT('%,', x.ProductCode, ',%'))
      AND (ISNULL(@TypeFilter, '') = '' OR CONCAT(',', @TypeFilter, ',') LIKE CONCAT('%,', x.DocumentType, ',%'))
      AND (ISNULL(@StatusFilter, '') = '' OR CONCAT(',', @StatusFilter, ',') LIKE CONCAT('%,', x.StatusGroup, ',%'))
      AND (ISNULL(@Keyword, '') = '' OR x.Keyword LIKE '%' + @Keyword + '%')
)
GO
CREATE PROCEDURE [dbo].[DataGrid_Sms]
    @CompanyCode nvarchar(50) = NULL,
    @Page int = 0,
    @PageSize int = 0,
    @SortBy nvarchar(50) = NULL,
    @SortOrder nvarchar(10) = NULL,
    @ProductFilter nvarchar(max) = NULL,
    @TypeFilter nvarchar(max) = NULL,
    @StatusFilter nvarchar(max) = NULL,
    @DateStart date = NULL,
    @DateEnd date = NULL,
    @Keyword nvarchar(200) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Size int = CASE WHEN @PageSize > 0 THEN @PageSize ELSE 2147483647 END;
    DECLARE @Offset bigint = CAST(CASE WHEN @Page > 0 THEN @Page ELSE 0 END AS bigint) * @Size;
    DECLARE @Sort nvarchar(50) = LOWER(@SortBy);
    DECLARE @Desc bit = CASE WHEN LOWER(@SortOrder) = 'desc' THEN 1 ELSE 0 END;

    SELECT * FROM [dbo].[DataGrid_SmsRows](@CompanyCode, @ProductFilter, @TypeFilter, @StatusFilter, @DateStart, @DateEnd, @Keyword) x
    ORDER BY
        CASE WHEN @Desc = 0 THEN CASE @Sort WHEN 'documentno' THEN x.DocumentNo WHEN 'etaxno' THEN x.EtaxNo WHEN 'companycode' THEN x.CompanyCode
            WHEN 'productcode' THEN x.ProductCode WHEN 'documenttype' THEN x.DocumentType WHEN 'smstelno' THEN x.SmstelNo
            WHEN 'keyword' THEN x.Keyword END END ASC,
        CASE WHEN @Desc = 1 THEN CASE @Sort WHEN 'documentno' THEN x.DocumentNo WHEN 'etaxno' THEN x.EtaxNo WHEN 'companycode' THEN x.CompanyCode
            WHEN 'productcode' THEN x.ProductCode WHEN 'documenttype' THEN x.DocumentType WHEN 'smstelno' THEN x.SmstelNo
            WHEN 'keyword' THEN x.Keyword END END DESC,
        CASE WHEN @Desc = 0 THEN CASE @Sort WHEN 'statusid' THEN x.StatusId WHEN 'statusgroup' THEN x.StatusGroup END END ASC,
        CASE WHEN @Desc = 1 THEN CASE @Sort WHEN 'statusid' THEN x.StatusId WHEN 'statusgroup' THEN x.StatusGroup END END DESC,
        CASE WHEN @Desc = 0 AND @Sort = 'datestart' THEN x.DateStart END ASC,
        x.DateStart DESC, x.DocumentNo, x.SmstelNo
    OFFSET @Offset ROWS FETCH NEXT @Size ROWS ONLY;

    SELECT COUNT(1) AS Total FROM [dbo].[DataGrid_SmsRows](@CompanyCode, @ProductFilter, @TypeFilter, @StatusFilter, @DateStart, @DateEnd, @Keyword);
END
GO
-- The documents in the RD flow (with an RD status); @StatusFilter lists RD status codes, the dates bound IssueDate.
CREATE FUNCTION [dbo].[DataGrid_TransferRdRows](@CompanyCode nvarchar(50), @ProductFilter nvarchar(max), @TypeFilter nvarchar(max),
    @StatusFilter nvarchar(max), @DateStart date, @DateEnd date, @Keyword nvarchar(200))
RETURNS TABLE
AS
RETURN (
    SELECT d.DocumentNo, d.EtaxNo, d.ProductCode, d.DocumentType, d.ConversationId, d.RdstatusId AS RdStatus,
           [dbo].[RdStatusGroup](d.RdstatusId, d.StatusId) AS StatusGroup, d.DateDocument AS IssueDate
    FROM [dbo].[JobTaskDetails] d
    WHERE d.RdstatusId IS NOT NULL
      AND (ISNULL(@CompanyCode, '') = '' OR d.CompanyCode = @CompanyCode)
      AND (@DateStart IS NULL OR d.DateDocument >= @DateStart)
      AND (@DateEnd IS NULL OR d.DateDocument < DATEADD(DAY, 1, @DateEnd))
      AND (ISNULL(@ProductFilter, '') = '' OR CONCAT(',', @ProductFilter, ',') LIKE CONCAT('%,', d.ProductCode, ',%'))
      AND (ISNULL(@TypeFilter, '') = '' OR CONCAT(',', @TypeFilter, ',') LIKE CONCAT('%,', d.DocumentType, ',%'))
      AND (ISNULL(@StatusFilter, '') = '' OR CONCAT(',', @StatusFilter, ',') LIKE CONCAT('%,', d.RdstatusId, ',%'))
      AND (ISNULL(@Keyword, '') = '' OR CONCAT(d.DocumentNo, ' ', d.EtaxNo, ' ', d.ConversationId) LIKE '%' + @Keyword + '%')
)
GO
CREATE PROCEDURE [dbo].[DataGrid_TransferRd]
    @CompanyCode nvarchar(50) = NULL,
    @Page int = 0,
    @PageSize int = 0,
    @SortBy nvarchar(50) = NULL,
    @SortOrder nvarchar(10) = NULL,
    @ProductFilter nvarchar(max) = NULL,
    @TypeFilter nvarchar(max) = NULL,
    @StatusFilter nvarchar(max) = NULL,
    @DateStart date = NULL,
    @DateEnd date = NULL,
    @Keyword nvarchar(200) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Size int = CASE WHEN @PageSize > 0 THEN @PageSize ELSE 2147483647 END;
    DECLARE @Offset bigint = CAST(CASE WHEN @Page > 0 THEN @Page ELSE 0 END AS bigint) * @Size;
    DECLARE @Sort nvarchar(50) = LOWER(@SortBy);
    DECLARE @Desc bit = CASE WHEN LOWER(@SortOrder) = 'desc' THEN 1 ELSE 0 END;

    SELECT * FROM [dbo].[DataGrid_TransferRdRows](@CompanyCode, @ProductFilter, @TypeFilter, @StatusFilter, @DateStart, @DateEnd, @Keyword) x
    ORDER BY
        CASE WHEN @Desc = 0 THEN CASE @Sort WHEN 'documentno' THEN x.DocumentNo WHEN 'etaxno' THEN x.EtaxNo WHEN 'productcode' THEN x.ProductCode
            WHEN 'documenttype' THEN x.DocumentType WHEN 'conversationid' THEN x.ConversationId END END ASC,
        CASE WHEN @Desc = 1 THEN CASE @Sort WHEN 'documentno' THEN x.DocumentNo WHEN 'etaxno' THEN x.EtaxNo WHEN 'productcode' THEN x.ProductCode
            WHEN 'documenttype' THEN x.DocumentType WHEN 'conversationid' THEN x.ConversationId END END DESC,
        CASE WHEN @Desc = 0 THEN CASE @Sort WHEN 'rdstatus' THEN x.RdStatus WHEN 'statusgroup' THEN x.StatusGroup END END ASC,
        CASE WHEN @Desc = 1 THEN CASE @Sort WHEN 'rdstatus' THEN x.RdStatus WHEN 'statusgroup' THEN x.StatusGroup END END DESC,
        CASE WHEN @Desc = 0 AND @Sort = 'issuedate' THEN x.IssueDate END ASC,
        x.IssueDate DESC, x.DocumentNo, x.EtaxNo
    OFFSET @Offset ROWS FETCH NEXT @Size ROWS ONLY;

    SELECT COUNT(1) AS Total FROM [dbo].[DataGrid_TransferRdRows](@CompanyCode, @ProductFilter, @TypeFilter, @StatusFilter, @DateStart, @DateEnd, @Keyword);
END
GO
-- The completed documents counted per product, template, type and document date.
CREATE FUNCTION [dbo].[DataGrid_ReportRows](@CompanyCode nvarchar(50), @ProductFilter nvarchar(max), @DocumentTypeFilter nvarchar(max),
    @DateStart date, @DateEnd date, @Keyword nvarchar(200))
RETURNS TABLE
AS
RETURN (
    SELECT d.CompanyCode, d.ProductCode, d.TemplateNo, d.DocumentType, d.DateDocument, CAST(COUNT(1) AS int) AS TotalDocument
    FROM [dbo].[JobTaskDetails] d
    WHERE d.StatusId = 9999 AND d.DateDocument IS NOT NULL
      AND (ISNULL(@CompanyCode, '') = '' OR d.CompanyCode = @CompanyCode)
      AND (@DateStart IS NULL OR d.DateDocument >= @DateStart)
      AND (@DateEnd IS NULL OR d.DateDocument < DATEADD(DAY, 1, @DateEnd))
      AND (ISNULL(@ProductFilter, '') = '' OR CONCAT(',', @ProductFilter, ',') LIKE CONCAT('%,', d.ProductCode, ',%'))
      AND (ISNULL(@DocumentTypeFilter, '') = '' OR CONCAT(',', @DocumentTypeFilter, ',') LIKE CONCAT('%,', d.DocumentType, ',%'))
      AND (ISNULL(@Keyword, '') = '' OR CONCAT(d.ProductCode, ' ', d.TemplateNo, ' ', d.DocumentType) LIKE '%' + @Keyword + '%')
    GROUP BY d.CompanyCode, d.ProductCode, d.TemplateNo, d.DocumentType, d.DateDocument
)
GO
CREATE PROCEDURE [dbo].[DataGrid_Report]
    @CompanyCode nvarchar(50) = NULL,
    @Page int = 0,
    @PageSize int = 0,
    @SortBy nvarchar(50) = NULL,
    @SortOrder nvarchar(10) = NULL,
    @ProductFilter nvarchar(max) = NULL,
    @DocumentTypeFilter nvarchar(max) = NULL,
    @DateStart date = NULL,
    @DateEnd date = NULL,
    @Keyword nvarchar(200) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Size int = CASE WHEN @PageSize > 0 THEN @PageSize ELSE 2147483647 END;
    DECLARE @Offset bigint = CAST(CASE WHEN @Page > 0 THEN @Page ELSE 0 END AS bigint) * @Size;
    DECLARE @Sort nvarchar(50) = LOWER(@SortBy);
    DECLARE @Desc bit = CASE WHEN LOWER(@SortOrder) = 'desc' THEN 1 ELSE 0 END;

    SELECT * FROM [dbo].[DataGrid_ReportRows](@CompanyCode, @ProductFilter, @DocumentTypeFilter, @DateStart, @DateEnd, @Keyword) x
    ORDER BY
        CASE WHEN @Desc = 0 THEN CASE @Sort WHEN 'companycode' THEN x.CompanyCode WHEN 'productcode' THEN x.ProductCode
            WHEN 'templateno' THEN x.TemplateNo WHEN 'documenttype' THEN x.DocumentType END END ASC,
        CASE WHEN @Desc = 1 THEN CASE @Sort WHEN 'companycode' THEN x.CompanyCode WHEN 'productcode' THEN x.ProductCode
            WHEN 'templateno' THEN x.TemplateNo WHEN 'documenttype' THEN x.DocumentType END END DESC,
        CASE WHEN @Desc = 0 AND @Sort = 'totaldocument' THEN x.TotalDocument END ASC,
        CASE WHEN @Desc = 1 AND @Sort = 'totaldocument' THEN x.TotalDocument END DESC,
        CASE WHEN @Desc = 0 AND @Sort = 'datedocument' THEN x.DateDocument END ASC,
        x.DateDocument DESC, x.ProductCode, x.TemplateNo, x.DocumentType
    OFFSET @Offset ROWS FETCH NEXT @Size ROWS ONLY;

    SELECT COUNT(1) AS Total FROM [dbo].[DataGrid_ReportRows](@CompanyCode, @ProductFilter, @DocumentTypeFilter, @DateStart, @DateEnd, @Keyword);
END
GO
-- The documents of a company; @StatusFilter lists StatusId values.
CREATE FUNCTION [dbo].[DataGrid_DocumentJobsRows](@CompanyCode nvarchar(50), @UserFilter nvarchar(max), @SellerFilter nvarchar(max),
    @StatusFilter nvarchar(max), @DateCreatedStart date, @DateCreatedEnd date, @DateDocumentStart date, @DateDocumentEnd date,
    @Keyword nvarchar(200))
RETURNS TABLE
AS
RETURN (
    SELECT d.DocumentNo, d.EtaxNo, d.DocumentType, d.SellerTaxNo, d.SellerName, d.CreatedBy, d.StatusId, d.DateCreated, d.DateDocument
    FROM [dbo].[JobTaskDetails] d
    WHERE (ISNULL(@CompanyCode, '') = '' OR d.CompanyCode = @CompanyCode)
      AND (ISNULL(@UserFilter, '') = '' OR CONCAT(',', @UserFilter, ',') LIKE CONCAT('%,', d.CreatedBy, ',%'))
      AND (ISNULL(@SellerFilter, '') = '' OR CONCAT(',', @SellerFilter, ',') LIKE CONCAT('%,', d.SellerTaxNo, ',%'))
      AND (ISNULL(@StatusFilter, '') = '' OR CONCAT(',', @StatusFilter, ',') LIKE CONCAT('%,', d.StatusId, ',%'))
      AND (@DateCreatedStart IS NULL OR d.DateCreated >= @DateCreatedStart)
      AND (@DateCreatedEnd IS NULL OR d.DateCreated < DATEADD(DAY, 1, @DateCreatedEnd))
      AND (@DateDocumentStart IS NULL OR d.DateDocument >= @DateDocumentStart)
      AND (@DateDocumentEnd IS NULL OR d.DateDocument < DATEADD(DAY, 1, @DateDocumentEnd))
      AND (ISNULL(@Keyword, '') = '' OR CONCAT(d.DocumentNo, ' ', d.EtaxNo, ' ', d.SellerTaxNo, ' ', d.SellerName, ' ', d.CreatedBy) LIKE '%' + @Keyword + '%')
)
GO
CREATE PROCEDURE [dbo].[DataGrid_DocumentJobs]
    @CompanyCode nvarchar(50) = NULL,
    @Page int = 0,
    @PageSize int = 0,
    @SortBy nvarchar(50) = NULL,
    @SortOrder nvarchar(10) = NULL,
    @UserFilter nvarchar(max) = NULL,
    @SellerFilter nvarchar(max) = NULL,
    @StatusFilter nvarchar(max) = NULL,
    @DateCreatedStart date = NULL,
    @DateCreatedEnd date = NULL,
    @DateDocumentStart date = NULL,
    @DateDocumentEnd date = NULL,
    @Keyword nvarchar(200) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Size int = CASE WHEN @PageSize > 0 THEN @PageSize ELSE 2147483647 END;
    DECLARE @Offset bigint = CAST(CASE WHEN @Page > 0 THEN @Page ELSE 0 END AS bigint) * @Size;
    DECLARE @Sort nvarchar(50) = LOWER(@SortBy);
    DECLARE @Desc bit = CASE WHEN LOWER(@SortOrder) = 'desc' THEN 1 ELSE 0 END;

    SELECT * FROM [dbo].[DataGrid_DocumentJobsRows](@CompanyCode, @UserFilter, @SellerFilter, @StatusFilter, @DateCreatedStart, @DateCreatedEnd,
        @DateDocumentStart, @DateDocumentEnd, @Keyword) x
    ORDER BY
        CASE WHEN @Desc = 0 THEN CASE @Sort WHEN 'documentno' THEN x.DocumentNo WHEN 'etaxno' THEN x.EtaxNo WHEN 'documenttype' THEN x.DocumentType
            WHEN 'sellertaxno' THEN x.SellerTaxNo WHEN 'sellername' THEN x.SellerName WHEN 'createdby' THEN x.CreatedBy END END ASC,
        CASE WHEN @Desc = 1 THEN CASE @Sort WHEN 'documentno' THEN x.DocumentNo WHEN 'etaxno' THEN x.EtaxNo WHEN 'documenttype' THEN x.DocumentType
            WHEN 'sellertaxno' THEN x.SellerTaxNo WHEN 'sellername' THEN x.SellerName WHEN 'createdby' THEN x.CreatedBy END END DESC,
        CASE WHEN @Desc = 0 AND @Sort = 'statusid' THEN x.StatusId END ASC,
        CASE WHEN @Desc = 1 AND @Sort = 'statusid' THEN x.StatusId END DESC,
        CASE WHEN @Desc = 0 AND @Sort = 'datedocument' THEN x.DateDocument END ASC,
        CASE WHEN @Desc = 1 AND @Sort = 'datedocument' THEN x.DateDocument END DESC,
        CASE WHEN @Desc = 0 AND @Sort = 'datecreated' THEN x.DateCreated END ASC,
        x.DateCreated DESC, x.DocumentNo, x.EtaxNo
    OFFSET @Offset ROWS FETCH NEXT @Size ROWS ONLY;

    SELECT COUNT(1) AS Total FROM [dbo].[DataGrid_DocumentJobsRows](@CompanyCode, @UserFilter, @SellerFilter, @StatusFilter, @DateCreatedStart,
        @DateCreatedEnd, @DateDocumentStart, @DateDocumentEnd, @Keyword);
END
GO
-- The customers of a company; @Filter lists TaxIdSchemeId values.
CREATE FUNCTION [dbo].[DataGrid_CustomerRows](@CompanyCode nvarchar(50), @Filter nvarchar(max), @Keyword nvarchar(200))
RETURNS TABLE
AS
RETURN (
    SELECT c.TaxId, c.TaxIdSchemeId, c.CustomerName, c.EmailAddress, c.PhoneNumber
    FROM [dbo].[Customer] c
    WHERE (ISNULL(@CompanyCode, '') = '' OR c.CompanyCode = @CompanyCode)
      AND (ISNULL(@Filter, '') = '' OR CONCAT(',', @Filter, ',') LIKE CONCAT('%,', c.TaxIdSchemeId, ',%'))
      AND (ISNULL(@Keyword, '') = '' OR CONCAT(c.TaxId, ' ', c.CustomerName, ' ', c.EmailAddress, ' ', c.PhoneNumber) LIKE '%' + @Keyword + '%')
)
GO
CREATE PROCEDURE [dbo].[DataGrid_Customer]
    @CompanyCode nvarchar(50) = NULL,
    @Page int = 0,
    @PageSize int = 0,
    @SortBy nvarchar(50) = NULL,
    @SortOrder nvarchar(10) = NULL,
    @Filter nvarchar(max) = NULL,
    @Keyword nvarchar(200) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Size int = CASE WHEN @PageSize > 0 THEN @PageSize ELSE 2147483647 END;
    DECLARE @Offset bigint = CAST(CASE WHEN @Page > 0 THEN @Page ELSE 0 END AS bigint) * @Size;
    DECLARE @Sort nvarchar(50) = LOWER(@SortBy);
    DECLARE @Desc bit = CASE WHEN LOWER(@SortOrder) = 'desc' THEN 1 ELSE 0 END;

    SELECT * FROM [dbo].[DataGrid_CustomerRows](@CompanyCode, @Filter, @Keyword) x
    ORDER BY
        CASE WHEN @Desc = 0 THEN CASE @Sort WHEN 'taxid' THEN x.TaxId WHEN 'taxidschemeid' THEN x.TaxIdSchemeId WHEN 'customername' THEN x.CustomerName
            WHEN 'emailaddress' THEN x.EmailAddress WHEN 'phonenumber' THEN x.PhoneNumber END END ASC,
        CASE WHEN @Desc = 1 THEN CASE @Sort WHEN 'taxid' THEN x.TaxId WHEN 'taxidschemeid' THEN x.TaxIdSchemeId WHEN 'customername' THEN x.CustomerName
            WHEN 'emailaddress' THEN x.EmailAddress WHEN 'phonenumber' THEN x.PhoneNumber END END DESC,
        x.CustomerName, x.TaxId
    OFFSET @Offset ROWS FETCH NEXT @Size ROWS ONLY;

    SELECT COUNT(1) AS Total FROM [dbo].[DataGrid_CustomerRows](@CompanyCode, @Filter, @Keyword);
END
GO
-- The documents of one product and template dated in [@DateStart, @DateEnd] (both exact and inclusive).
CREATE FUNCTION [dbo].[DataGrid_DailyReportRows](@CompanyCode nvarchar(50), @DateStart datetime2, @DateEnd datetime2, @ProductCode nvarchar(50),
    @TemplateNo nvarchar(50), @DocumentType nvarchar(50), @Keyword nvarchar(200))
RETURNS TABLE
AS
RETURN (
    SELECT d.EtaxNo, d.DocumentNo, d.DocumentType, d.ProductCode, d.TemplateNo, d.StatusId, d.DateDocument
    FROM [dbo].[JobTaskDetails] d
    WHERE (ISNULL(@CompanyCode, '') = '' OR d.CompanyCode = @CompanyCode)
      AND (@DateStart IS NULL OR d.DateDocument >= @DateStart)
      AND (@DateEnd IS NULL OR d.DateDocument <= @DateEnd)
      AND (ISNULL(@ProductCode, '') = '' OR d.ProductCode = @ProductCode)
      AND (ISNULL(@TemplateNo, '') = '' OR d.TemplateNo = @TemplateNo)
      AND (ISNULL(@DocumentType, '') = '' OR d.DocumentType = @DocumentType)
      AND (ISNULL(@Keyword, '') = '' OR CONCAT(d.DocumentNo, ' ', d.EtaxNo, ' ', d.DocumentType) LIKE '%' + @Keyword + '%')
)
GO
CREATE PROCEDURE [dbo].[DataGrid_DailyReport]
    @CompanyCode nvarchar(50) = NULL,
    @DateStart datetime2 = NULL,
    @DateEnd datetime2 = NULL,
    @Page int = 0,
    @PageSize int = 0,
    @ProductCode nvarchar(50) = NULL,
    @TemplateNo nvarchar(50) = NULL,
    @DocumentType nvarchar(50) = NULL,
    @SortBy nvarchar(50) = NULL,
    @SortOrder nvarchar(10) = NULL,
    @Keyword nvarchar(200) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Size int = CASE WHEN @PageSize > 0 THEN @PageSize ELSE 2147483647 END;
    DECLARE @Offset bigint = CAST(CASE WHEN @Page > 0 THEN @Page ELSE 0 END AS bigint) * @Size;
    DECLARE @Sort nvarchar(50) = LOWER(@SortBy);
    DECLARE @Desc bit = CASE WHEN LOWER(@SortOrder) = 'desc' THEN 1 ELSE 0 END;

    SELECT * FROM [dbo].[DataGrid_DailyReportRows](@CompanyCode, @DateStart, @DateEnd, @ProductCode, @TemplateNo, @DocumentType, @Keyword) x
    ORDER BY
        CASE WHEN @Desc = 0 THEN CASE @Sort WHEN 'etaxno' THEN x.EtaxNo WHEN 'documentno' THEN x.DocumentNo WHEN 'documenttype' THEN x.DocumentType
            WHEN 'productcode' THEN x.ProductCode WHEN 'templateno' THEN x.TemplateNo END END ASC,
        CASE WHEN @Desc = 1 THEN CASE @Sort WHEN 'etaxno' THEN x.EtaxNo WHEN 'documentno' THEN x.DocumentNo WHEN 'documenttype' THEN x.DocumentType
            WHEN 'productcode' THEN x.ProductCode WHEN 'templateno' THEN x.TemplateNo END END DESC,
        CASE WHEN @Desc = 0 AND @Sort = 'statusid' THEN x.StatusId END ASC,
        CASE WHEN @Desc = 1 AND @Sort = 'statusid' THEN x.StatusId END DESC,
        CASE WHEN @Desc = 1 AND @Sort = 'datedocument' THEN x.DateDocument END DESC,
        x.DateDocument, x.DocumentNo, x.EtaxNo
    OFFSET @Offset ROWS FETCH NEXT @Size ROWS ONLY;

    SELECT COUNT(1) AS Total FROM [dbo].[DataGrid_DailyReportRows](@CompanyCode, @DateStart, @DateEnd, @ProductCode, @TemplateNo, @DocumentType, @Keyword);
END
GO
-- Dashboards: @dateField 'dateDocument' or 'dateCreated' bounds the documents' date of that name; any other value the
-- delivery's own date (DateSent of an e-mail or SMS, DateCreated of a document or job). Both bounds are inclusive.
CREATE PROCEDURE [dbo].[Dashboard_EmailCount]
    @companyCode nvarchar(50) = NULL,
    @dateStart datetime2 = NULL,
    @dateEnd datetime2 = NULL,
    @dateField nvarchar(50) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Field nvarchar(50) = LOWER(@dateField);

    SELECT x.StatusId, COUNT(1) AS [Count]
    FROM (
        SELECT r.StatusId, CASE @Field WHEN 'datedocument' THEN d.DateDocument WHEN 'datecreated' THEN d.DateCreated ELSE r.DateSent END AS DateValue
        FROM [dbo].[EmailDeliveryReports] r
        JOIN [dbo].[JobTaskDetails] d ON d.EtaxNo = r.EtaxNo AND d.DocumentNo = r.DocumentNo
        WHERE ISNULL(@companyCode, '') = '' OR d.CompanyCode = @companyCode
    ) x
    WHERE (@dateStart IS NULL OR x.DateValue >= @dateStart) AND (@dateEnd IS NULL OR x.DateValue <= @dateEnd)
    GROUP BY x.StatusId
    ORDER BY x.StatusId;
END
GO
CREATE PROCEDURE [dbo].[Dashboard_SmsCount]
    @companyCode nvarchar(50) = NULL,
    @dateStart datetime2 = NULL,
    @dateEnd datetime2 = NULL,
    @dateField nvarchar(50) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Field nvarchar(50) = LOWER(@dateField);

    SELECT x.StatusId, COUNT(1) AS [Count]
    FROM (
        SELECT s.StatusId, CASE @Field WHEN 'datedocument' THEN d.DateDocument WHEN 'datecreated' THEN d.DateCreated ELSE s.DateSent END AS DateValue
        FROM [dbo].[SmsdeliveryReports] s
        LEFT JOIN [dbo].[JobTaskDetails] d ON d.EtaxNo = s.EtaxNo AND d.DocumentNo = s.DocumentNo
        WHERE ISNULL(@companyCode, '') = '' OR s.CompanyCode = @companyCode
    ) x
    WHERE (@dateStart IS NULL OR x.DateValue >= @dateStart) AND (@dateEnd IS NULL OR x.DateValue <= @dateEnd)
    GROUP BY x.StatusId
    ORDER BY x.StatusId;
END
GO
CREATE PROCEDURE [dbo].[Dashboard_TransferRD]
    @companyCode nvarchar(50) = NULL,
    @dateStart datetime2 = NULL,
    @dateEnd datetime2 = NULL,
    @dateField nvarchar(50) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Field nvarchar(50) = LOWER(@dateField);

    SELECT x.StatusId, COUNT(1) AS [Count]
    FROM (
        SELECT d.RdstatusId AS StatusId, CASE @Field WHEN 'datedocument' THEN d.DateDocument ELSE d.DateCreated END AS DateValue
        FROM [dbo].[JobTaskDetails] d
        WHERE d.RdstatusId IS NOT NULL AND (ISNULL(@companyCode, '') = '' OR d.CompanyCode = @companyCode)
    ) x
    WHERE (@dateStart IS NULL OR x.DateValue >= @dateStart) AND (@dateEnd IS NULL OR x.DateValue <= @dateEnd)
    GROUP BY x.StatusId
    ORDER BY x.StatusId;
END
GO
CREATE PROCEDURE [dbo].[Dashboard_Metrics]
    @companyCode nvarchar(50) = NULL,
    @dateStart datetime2 = NULL,
    @dateEnd datetime2 = NULL,
    @dateField nvarchar(50) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Field nvarchar(50) = LOWER(@dateField);
    DECLARE @Company nvarchar(50) = ISNULL(@companyCode, '');

    SELECT
        (SELECT COUNT(1) FROM [dbo].[JobTasks] j
         WHERE (@Company = '' OR j.CompanyCode = @Company)
           AND (@dateStart IS NULL OR j.DateCreated >= @dateStart) AND (@dateEnd IS NULL OR j.DateCreated <= @dateEnd)) AS TotalJob,
        (SELECT COUNT(1) FROM (SELECT CASE @Field WHEN 'datedocument' THEN d.DateDocument ELSE d.DateCreated END AS DateValue
                               FROM [dbo].[JobTaskDetails] d WHERE @Company = '' OR d.CompanyCode = @Company) x
         WHERE (@dateStart IS NULL OR x.DateValue >= @dateStart) AND (@dateEnd IS NULL OR x.DateValue <= @dateEnd)) AS TotalDocument,
        (SELECT COUNT(1) FROM (SELECT CASE @Field WHEN 'datedocument' THEN d.DateDocument WHEN 'datecreated' THEN d.DateCreated ELSE r.DateSent END AS DateValue
                               FROM [dbo].[EmailDeliveryReports] r
                               JOIN [dbo].[JobTaskDetails] d ON d.EtaxNo = r.EtaxNo AND d.DocumentNo = r.DocumentNo
                               WHERE @Company = '' OR d.CompanyCode = @Company) x
         WHERE (@dateStart IS NULL OR x.DateValue >= @dateStart) AND (@dateEnd IS NULL OR x.DateValue <= @dateEnd)) AS TotalEmail,
        (SELECT COUNT(1) FROM (SELECT CASE @Field WHEN 'datedocument' THEN d.DateDocument WHEN 'datecreated' THEN d.DateCreated ELSE s.DateSent END AS DateValue
                               FROM [dbo].[SmsdeliveryReports] s
                               LEFT JOIN [dbo].[JobTaskDetails] d ON d.EtaxNo = s.EtaxNo AND d.DocumentNo = s.DocumentNo
                               WHERE @Company = '' OR s.CompanyCode = @Company) x
         WHERE (@dateStart IS NULL OR x.DateValue >= @dateStart) AND (@dateEnd IS NULL OR x.DateValue <= @dateEnd)) AS TotalSms,
        (SELECT COUNT(1) FROM (SELECT CASE @Field WHEN 'datedocument' THEN d.DateDocument ELSE d.DateCreated END AS DateValue
                               FROM [dbo].[JobTaskDetails] d
                               WHERE d.RdstatusId IS NOT NULL AND (@Company = '' OR d.CompanyCode = @Company)) x
         WHERE (@dateStart IS NULL OR x.DateValue >= @dateStart) AND (@dateEnd IS NULL OR x.DateValue <= @dateEnd)) AS TotalTransferRd;
END
GO
-- The completed documents of @year per month and type; @types lists document types (NULL: every type).
CREATE PROCEDURE [dbo].[Dashboard_Transaction]
    @companyCode nvarchar(50) = NULL,
    @year int = NULL,
    @types nvarchar(max) = NULL,
    @dateField nvarchar(50) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Field nvarchar(50) = LOWER(@dateField);

    SELECT MONTH(x.DateValue) AS [Month], x.DocumentType, COUNT(1) AS [Count]
    FROM (
        SELECT d.DocumentType, CASE @Field WHEN 'datedocument' THEN d.DateDocument ELSE d.DateCreated END AS DateValue
        FROM [dbo].[JobTaskDetails] d
        WHERE d.StatusId = 9999
          AND (ISNULL(@companyCode, '') = '' OR d.CompanyCode = @companyCode)
          AND (ISNULL(@types, '') = '' OR CONCAT(',', @types, ',') LIKE CONCAT('%,', d.DocumentType, ',%'))
    ) x
    WHERE x.DateValue IS NOT NULL AND (@year IS NULL OR YEAR(x.DateValue) = @year)
    GROUP BY MONTH(x.DateValue), x.DocumentType
    ORDER BY MONTH(x.DateValue), x.DocumentType;
END
GO
-- The documents dated in [@start, @end] (inclusive), with the last time a history row gave them a cancelled status.
CREATE PROCEDURE [dbo].[Report_JobTaskDetail_WithCancelHistory]
    @companyCode nvarchar(50) = NULL,
    @start datetime2 = NULL,
    @end datetime2 = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT d.EtaxNo, d.DocumentNo, d.DocumentType, d.CompanyCode, d.StatusId, d.DateDocument, h.DateCreated AS DateCancelled
    FROM [dbo].[JobTaskDetails] d
    LEFT JOIN [dbo].[JobTaskDetailHistory] h ON h.EtaxNo = d.EtaxNo AND h.DocumentNo = d.DocumentNo AND h.StatusId >= 9100 AND h.StatusId <> 9999
        AND NOT EXISTS (SELECT 1 FROM [dbo].[JobTaskDetailHistory] n
                        WHERE n.EtaxNo = h.EtaxNo AND n.DocumentNo = h.DocumentNo AND n.StatusId >= 9100 AND n.StatusId <> 9999
                          AND (n.DateCreated > h.DateCreated OR (n.DateCreated = h.DateCreated AND n.Id > h.Id)))
    WHERE (ISNULL(@companyCode, '') = '' OR d.CompanyCode = @companyCode)
      AND (@start IS NULL OR d.DateDocument >= @start)
      AND (@end IS NULL OR d.DateDocument <= @end)
    ORDER BY d.DateDocument, d.DocumentNo;
END
GO
-- The completed documents created in the range, per delivery method: 1 e-mail, 2 SMS, 3 both, 0 neither.
CREATE PROCEDURE [dbo].[Report_TransactionCount]
    @StartDate date = NULL,
    @EndDate date = NULL,
    @ClientId int = NULL,
    @CompanyCode nvarchar(50) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT x.DeliveryMethod, COUNT(1) AS [Count]
    FROM (
        SELECT CASE WHEN d.EmailStatusId IS NOT NULL AND d.SmsstatusId IS NOT NULL THEN 3
                    WHEN d.EmailStatusId IS NOT NULL THEN 1
                    WHEN d.SmsstatusId IS NOT NULL THEN 2
                    ELSE 0 END AS DeliveryMethod
        FROM [dbo].[JobTaskDetails] d
        JOIN [dbo].[Companies] c ON c.CompanyCode = d.CompanyCode
        WHERE d.StatusId = 9999
          AND (@ClientId IS NULL OR c.RefClientId = @ClientId)
          AND (ISNULL(@CompanyCode, '') = '' OR d.CompanyCode = @CompanyCode)
          AND (@StartDate IS NULL OR d.DateCreated >= @StartDate)
          AND (@EndDate IS NULL OR d.DateCreated < DATEADD(DAY, 1, @EndDate))
    ) x
    GROUP BY x.DeliveryMethod
    ORDER BY x.DeliveryMethod;
END
GO
-- The documents created from @start's day through @end's day (NULL: no end), per period of @datePart
-- (1 day, 2 month, 3 year): all, completed, failed.
CREATE PROCEDURE [dbo].[Transactions_Summary]
    @companyCode nvarchar(50),
    @datePart int = 1,
    @start date = NULL,
    @end date = NULL,
    @productCode nvarchar(50) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT x.Period, COUNT(1) AS Total,
           COUNT(CASE WHEN x.StatusId = 9999 THEN 1 END) AS Success,
           COUNT(CASE WHEN x.StatusId >= 2000 AND x.StatusId < 9100 THEN 1 END) AS Error
    FROM (
        SELECT DATEFROMPARTS(YEAR(d.DateCreated), CASE WHEN @datePart = 3 THEN 1 ELSE MONTH(d.DateCreated) END,
                             CASE WHEN @datePart IN (2, 3) THEN 1 ELSE DAY(d.DateCreated) END) AS Period, d.StatusId
        FROM [dbo].[JobTaskDetails] d
        WHERE (ISNULL(@companyCode, '') = '' OR d.CompanyCode = @companyCode)
          AND (ISNULL(@productCode, '') = '' OR d.ProductCode = @productCode)
          AND (@start IS NULL OR d.DateCreated >= @start)
          AND (@end IS NULL OR d.DateCreated < DATEADD(DAY, 1, @end))
    ) x
    GROUP BY x.Period
    ORDER BY x.Period;
END
GO
-- The jobs (@type 1) or documents (@type 2) created from @start's day through @end's day (NULL: no end), counted
-- by outcome: completed, failed, pending (below 2000); Total counts the cancelled ones too.
CREATE PROCEDURE [dbo].[Job_Summary]
    @companyCode nvarchar(50),
    @type int = 2,
    @start date = NULL,
    @end date = NULL,
    @productCode nvarchar(50) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT COUNT(1) AS Total,
           COUNT(CASE WHEN x.StatusId = 9999 THEN 1 END) AS Success,
           COUNT(CASE WHEN x.StatusId >= 2000 AND x.StatusId < 9100 THEN 1 END) AS Error,
           COUNT(CASE WHEN x.StatusId < 2000 THEN 1 END) AS Pending
    FROM (
        SELECT j.StatusId FROM [dbo].[JobTasks] j
        WHERE @type = 1
          AND (ISNULL(@companyCode, '') = '' OR j.CompanyCode = @companyCode)
          AND (@start IS NULL OR j.DateCreated >= @start)
          AND (@end IS NULL OR j.DateCreated < DATEADD(DAY, 1, @end))
          AND (ISNULL(@productCode, '') = '' OR EXISTS (SELECT 1 FROM [dbo].[JobTaskDetails] p WHERE p.EtaxNo = j.EtaxNo AND p.ProductCode = @productCode))
        UNION ALL
        SELECT d.StatusId FROM [dbo].[JobTaskDetails] d
        WHERE @type <> 1
          AND (ISNULL(@companyCode, '') = '' OR d.CompanyCode = @companyCode)
          AND (@start IS NULL OR d.DateCreated >= @start)
          AND (@end IS NULL OR d.DateCreated < DATEADD(DAY, 1, @end))
          AND (ISNULL(@productCode, '') = '' OR d.ProductCode = @productCode)
    ) x;
END
GO
-- Sets the e-mail and SMS status of the documents created from @start's day through @end's day to the status of
-- their latest delivery report, where one exists.
CREATE PROCEDURE [dbo].[Fix_Issue_Status]
    @start date,
    @end date
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE [dbo].[JobTaskDetails]
    SET EmailStatusId = (SELECT r.StatusId FROM [dbo].[EmailDeliveryReports] r
                         WHERE r.Id = (SELECT MAX(l.Id) FROM [dbo].[EmailDeliveryReports] l
                                       WHERE l.EtaxNo = JobTaskDetails.EtaxNo AND l.DocumentNo = JobTaskDetails.DocumentNo))
    WHERE DateCreated >= @start AND DateCreated < DATEADD(DAY, 1, @end)
      AND EXISTS (SELECT 1 FROM [dbo].[EmailDeliveryReports] l WHERE l.EtaxNo = JobTaskDetails.EtaxNo AND l.DocumentNo = JobTaskDetails.DocumentNo);

    UPDATE [dbo].[JobTaskDetails]
    SET SmsstatusId = (SELECT s.StatusId FROM [dbo].[SmsdeliveryReports] s
                       WHERE s.Id = (SELECT MAX(l.Id) FROM [dbo].[SmsdeliveryReports] l
                                     WHERE l.EtaxNo = JobTaskDetails.EtaxNo AND l.DocumentNo = JobTaskDetails.DocumentNo))
    WHERE DateCreated >= @start AND DateCreated < DATEADD(DAY, 1, @end)
      AND EXISTS (SELECT 1 FROM [dbo].[SmsdeliveryReports] l WHERE l.EtaxNo = JobTaskDetails.EtaxNo AND l.DocumentNo = JobTaskDetails.DocumentNo);
END
GO
-- The report rows (as DataGrid_Report counts them) of the document dates of one job. The report is counted from
-- JobTaskDetails when it is read, so there is nothing to store: the call returns the job's rows as they now stand.
CREATE PROCEDURE [dbo].[Update_ReportDateDocuments]
    @CompanyCode nvarchar(50) = NULL,
    @ETaxNo nvarchar(50) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT r.*
    FROM [dbo].[DataGrid_ReportRows](@CompanyCode, NULL, NULL, NULL, NULL, NULL) r
    WHERE EXISTS (SELECT 1 FROM [dbo].[JobTaskDetails] j
                  WHERE j.EtaxNo = @ETaxNo AND j.CompanyCode = r.CompanyCode AND j.ProductCode = r.ProductCode
                    AND j.TemplateNo = r.TemplateNo AND j.DocumentType = r.DocumentType AND j.DateDocument = r.DateDocument);
END
GO

-- The views and the table-valued and scalar functions the repositories read. Rules they share:
-- a report counts a document once it is completed (JobTaskDetails.StatusId 9999, as the document-type
-- dropdown and the transaction counts do); a company code or keyword of NULL or '' means any company or
-- no keyword, and a NULL date bound means no bound; the Keyword column joins the row's searchable text.

-- The VAT totals of each job order over its completed documents.
CREATE VIEW dbo.vwReportVats
AS
SELECT j.CompanyCode, j.JobOrderNo, MIN(j.DateCreated) AS DateCreated, CAST(COUNT(1) AS int) AS TotalDocument,
       CAST(SUM(d.TotalAmount) AS decimal(18,2)) AS TotalAmount, CAST(SUM(d.VatAmount) AS decimal(18,2)) AS VatAmount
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
       CAST((SELECT COUNT(1) FROM dbo.JobTaskDetailHistory h WHERE h.EtaxNo = d.EtaxNo AND h.DocumentNo = d.DocumentNo) AS int) AS HistoryCount
FROM dbo.JobTaskDetails d
GO

-- The completed documents of each company by type.
CREATE VIEW dbo.vwJobTaskDetailCount
AS
SELECT d.CompanyCode, d.DocumentType, CAST(COUNT(1) AS int) AS TotalDocument
FROM dbo.JobTaskDetails d
WHERE d.StatusId = 9999
GROUP BY d.CompanyCode, d.DocumentType
GO

-- Each e-mail sent for a document, with its job, product template and buyer.
CREATE VIEW dbo.vwEmailDeliveryReports
AS
SELECT d.CompanyCode, j.JobOrderNo, d.ConversationId, e.EtaxNo, d.ProductCode, d.TemplateNo, e.DocumentNo,
       e.EmailAddress,
       CAST((SELECT MAX(p.EmailTemplateId) FROM dbo.products p
             WHERE p.CompanyCode = d.CompanyCode AND p.ProductCode = d.ProductCode AND p.TemplateNo = d.TemplateNo) AS int) AS EmailTemplateId,
       e.StatusId, e.Message, e.DateSent, e.DateModified, e.DateCompleted, d.BuyerNo, d.BuyerTaxNo, d.BuyerName
FROM dbo.EmailDeliveryReports e
JOIN dbo.JobTaskDetails d ON d.EtaxNo = e.EtaxNo AND d.DocumentNo = e.DocumentNo
LEFT JOIN dbo.JobTasks j ON j.EtaxNo = e.EtaxNo
GO

-- The completed documents of each product and template on each document date.
CREATE VIEW dbo.vwReportDateDocuments
AS
SELECT d.CompanyCode, d.ProductCode, d.TemplateNo, d.DateDocument, CAST(COUNT(1) AS int) AS TotalDocument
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
                 CAST((SELECT COUNT(1) FROM dbo.JobTaskDetails d WHERE d.EtaxNo = j.EtaxNo) AS int) AS TotalDocument,
                 CAST((SELECT COUNT(1) FROM dbo.JobTaskDetails d WHERE d.EtaxNo = j.EtaxNo AND d.StatusId = 9999) AS int) AS CompletedDocument,
                 CONCAT(j.EtaxNo, ' ', j.JobOrderNo, ' ', j.CompanyCode) AS Keyword
          FROM dbo.JobTasks j
          WHERE (ISNULL(@companyCode, '') = '' OR j.CompanyCode = @companyCode)
            AND (@dateLimit IS NULL OR j.DateCreated >= @dateLimit)) t
    WHERE ISNULL(@keyword, '') = '' OR t.Keyword LIKE '%' + @keyword + '%'
)
GO

-- The e-mails sent from @dateLimit to @dateEnd, with their DeliveryStatusGroup.
CREATE FUNCTION dbo.EmailReportSummary(@companyCode nvarchar(50), @keyword nvarchar(200), @dateLimit datetime2, @dateEnd datetime2)
RETURNS TABLE
AS
RETURN
(
    SELECT t.*
    FROM (SELECT e.DocumentNo, e.EtaxNo, d.CompanyCode, d.ProductCode, d.DocumentType, e.EmailAddress, e.StatusId,
                 dbo.DeliveryStatusGroup(e.StatusId, d.StatusId) AS StatusGroup,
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
                 dbo.DeliveryStatusGroup(s.StatusId, d.StatusId) AS StatusGroup,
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
                 CAST((SELECT COUNT(1) FROM dbo.products p WHERE p.CompanyCode = c.CompanyCode) AS int) AS TotalProduct,
                 CAST((SELECT COUNT(1) FROM dbo.JobTaskDetails d WHERE d.CompanyCode = c.CompanyCode AND d.StatusId = 9999) AS int) AS TotalDocument,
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
