-- ==== i3 ====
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
