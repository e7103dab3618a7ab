/*
 * Reads one request log, by e-tax number or by id, with a hand-written SQL command on the
 * context's own connection instead of a LINQ query. Both methods take the same steps: open the
 * connection, run the query, map only the first row into a new RequestLog, and return null when no
 * row matches.
 */
using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;
using System;
using System.Text;
using System.Threading.Tasks;

using Microsoft.Data.SqlClient;

namespace valdaRia.Core.Data.Repository
{
    public class RequestLogRepository : Repository<RequestLog>, IRequestLogRepository
    {
        public RequestLogRepository(ValdaRiaDbContext context) : base(context) { }

        public async Task<RequestLog> GetLogByEtaxNo(string etaxNo)
        {
            var conn = Db.Database.GetDbConnection();
            using var cmd = conn.CreateCommand();
            // Column order matters. The reads below use ordinals 0 Id, 1 Action, 2 RawData, 3
            // ETaxNo and 4 IsBatch, so changing this select list means changing those reads too.
            cmd.CommandText = "SELECT [Id], [Action], [RawData], [ETaxNo], [IsBatch] FROM RequestLogs WHERE EtaxNO = @EtaxNO";
            cmd.Parameters.Add(new SqlParameter("@EtaxNO", etaxNo));

            await Db.Database.OpenConnectionAsync();
            using var result = await cmd.ExecuteReaderAsync();

            // There is no ORDER BY, so if several rows share the number, whichever row the server
            // returns first is used.
            if (await result.ReadAsync())
            {
                // RawData is read through a text reader on column 2 and copied whole with
                // ReadToEndAsync, not with GetString.
                using var reader = result.GetTextReader(2);

                var log = new RequestLog
                {
                    Id = result.GetInt64(0),
                    Action = result.GetString(1),
                    EtaxNo = result.GetString(3),
                    IsBatch = result.GetBoolean(4),
                    RawData = await reader.ReadToEndAsync()
                };

                return log;
            }

            return null;
        }

        public async Task<RequestLog> GetLogByIdAsync(long id)
        {
            var conn = Db.Database.GetDbConnection();
            using var cmd = conn.CreateCommand();
            // Same column list and ordinals as the e-tax lookup above, so the two must be kept in
            // step.
            cmd.CommandText = "SELECT [Id], [Action], [RawData], [ETaxNo], [IsBatch] FROM RequestLogs WHERE Id = @id";
            cmd.Parameters.Add(new SqlParameter("@id", id));

            await Db.Database.OpenConnectionAsync();
            using var result = await cmd.ExecuteReaderAsync();

            if (await result.ReadAsync())
            {
                using var reader = result.GetTextReader(2);

                var log = new RequestLog
                {
                    Id = result.GetInt64(0),
                    Action = result.GetString(1),
                    EtaxNo = result.GetString(3),
                    IsBatch = result.GetBoolean(4),
                    RawData = await reader.ReadToEndAsync()
                };

                return log;
            }

            return null;
        }
    }
}
