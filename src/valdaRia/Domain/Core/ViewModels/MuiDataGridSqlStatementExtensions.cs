using System.Data;
using Dapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace valdaRia.Domain.Core.ViewModels
{
    public static class MuiDataGridSqlStatementExtensions
    {
        /// <summary>
        /// Runs the statement with Dapper on the context's connection, inside the context's current
        /// transaction if there is one, and returns the page with its total and paging.
        /// </summary>
        public static async Task<MuiDataGridResponse<T>> ToMuiDataGridResponseAsync<T>(this MuiDataGridSqlStatement<T> statement,
            DbContext context, MuiDataGridQueryOption query)
        {
            var connection = context.Database.GetDbConnection();
            var transaction = context.Database.CurrentTransaction?.GetDbTransaction();
            // EF counts the opens, so a connection it already holds open stays open afterwards.
            await context.Database.OpenConnectionAsync();
            try
            {
                IEnumerable<T> rows;
                int total;
                if (statement.CommandType == CommandType.StoredProcedure)
                {
                    using var reader = await connection.QueryMultipleAsync(new CommandDefinition(statement.DataQuery,
                        statement.QueryParameters, transaction, commandType: CommandType.StoredProcedure));
                    rows = (await reader.ReadAsync<T>()).ToList();
                    // The second result set holds the total; a procedure without one counts its rows.
                    total = reader.IsConsumed ? rows.Count() : await reader.ReadFirstOrDefaultAsync<int>();
                }
                else
                {
                    rows = await connection.QueryAsync<T>(new CommandDefinition(statement.DataQuery, statement.QueryParameters, transaction));
                    total = await connection.ExecuteScalarAsync<int>(new CommandDefinition(statement.TotalRowQuery, statement.QueryParameters, transaction));
                }

                return new MuiDataGridResponse<T>(rows, total, query.ToPagingViewModel());
            }
            finally
            {
                await context.Database.CloseConnectionAsync();
            }
        }
    }
}
