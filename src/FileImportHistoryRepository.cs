using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;
using Microsoft.EntityFrameworkCore;
using ZonedDateTime;

namespace valdaRia.Core.Data.Repository;

/// <summary>
/// Provides data access methods for <see cref="FileImportHistory"/> entities, including query and persistence operations.
/// </summary>
public class FileImportHistoryRepository : Repository<FileImportHistory>, IFileImportHistoryRepository
{
    /// <summary>
    /// Initializes a new instance of the <see cref="FileImportHistoryRepository"/> class.
    /// </summary>
    /// <param name="context">The database context.</param>
    public FileImportHistoryRepository(ValdaRiaDbContext context) : base(context)
    {
        // Empty constructor
    }

    /// <summary>
    /// Creates a new file import history record asynchronously.
    /// </summary>
    /// <param name="history">The import history record to create.</param>
    /// <returns>A task containing <c>true</c> if the record is created successfully; otherwise, <c>false</c>.</returns>
    public async Task<bool> CreateHistoryAsync(FileImportHistory history)
    {
        // A null record is reported as a failure rather than an exception, so callers must check
        // the returned flag.
        if (history is null)
        {
            return false;
        }

        // The creation time is always set here, which overwrites any value the caller supplied.
        history.DateCreated = ZonedDateTimeHelper.Now;
        Db.Add(history);
        return await Db.SaveChangesAsync() > 0;
    }

    /// <summary>
    /// Gets file import history records for a company and file extension asynchronously and maps them to grid response format.
    /// </summary>
    /// <param name="companyCode">The company code.</param>
    /// <param name="fileExtension">The file extension filter.</param>
    /// <param name="query">The grid query options (filtering, sorting, and pagination).</param>
    /// <returns>A task containing paged file import history records mapped to <see cref="FileImportHistoryDto"/>.</returns>
    public async Task<MuiDataGridResponse<FileImportHistoryDto>> GetAllAsync(string companyCode,
                                                                              string fileExtension,
                                                                              MuiDataGridQueryOption query)
    {
        // The filter values are placed straight into the SQL text, so each one passes through
        // EscapeSqlLiteral to double its single quotes. For example, O'Neil becomes O''Neil. Grid
        // sorting falls back to DateCreated when the query names no sort field.
        var sqlStatement = query.CreateSqlStatement<FileImportHistoryDto>(
            tableName: "[dbo].[FileImportHistories]",
            defaultSortField: nameof(FileImportHistory.DateCreated),
            selectColumns: "*",
            whereCondition: $"CompanyCode = '{EscapeSqlLiteral(companyCode)}' AND FileExtension = '{EscapeSqlLiteral(fileExtension)}'");

        return await sqlStatement.ToMuiDataGridResponseAsync(Db, query);
    }

    /// <summary>
    /// Gets file import history records by input file name for a company and file extension asynchronously and maps them to grid response format.
    /// </summary>
    /// <param name="companyCode">The company code.</param>
    /// <param name="inputFileName">The input file name filter.</param>
    /// <param name="fileExtension">The file extension filter.</param>
    /// <param name="query">The grid query options (filtering, sorting, and pagination).</param>
    /// <returns>A task containing paged file import history records mapped to <see cref="FileImportHistoryDto"/>.</returns>
    public async Task<MuiDataGridResponse<FileImportHistoryDto>> GetListByInputFileNameAsync(string companyCode,
                                                                                              string inputFileName,
                                                                                              string fileExtension,
                                                                                              MuiDataGridQueryOption query)
    {
        // This is the same pattern as GetAllAsync, with the input file name added as a third
        // escaped condition.
        var sqlStatement = query.CreateSqlStatement<FileImportHistoryDto>(
            tableName: "[dbo].[FileImportHistories]",
            defaultSortField: nameof(FileImportHistory.DateCreated),
            selectColumns: "*",
            whereCondition: $"CompanyCode = '{EscapeSqlLiteral(companyCode)}' AND InputFileName = '{EscapeSqlLiteral(inputFileName)}' AND FileExtension = '{EscapeSqlLiteral(fileExtension)}'");

        return await sqlStatement.ToMuiDataGridResponseAsync(Db, query);
    }

    /// <summary>
    /// Escapes single quotes so that a value can be used inside a SQL string literal.
    /// </summary>
    /// <param name="value">The value to escape.</param>
    /// <returns>The escaped value, or null when the value is null.</returns>
    private static string? EscapeSqlLiteral(string? value)
    {
        // A null value gives null, which interpolates as an empty string, so the condition
        // compares against ''.
        return value?.Replace("'", "''");
    }
}
