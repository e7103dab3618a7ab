// Stand-in for Microsoft SQL Server (see SqlServerStandIn): a function or procedure of dbo.sql, kept as text.
// A function's Body is the expression or SELECT that replaces a call; a procedure's Body is what follows AS.
// A scalar function's ReturnType is the SQLite type its value is cast to, so that the call keeps its RETURNS type.
using System.Text.RegularExpressions;

namespace SqlServer
{
    internal sealed record SqlRoutine(string Name, bool IsProcedure, List<SqlVariable> Parameters, string Body, string ReturnType = null)
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        /// <summary>Reads `CREATE [OR ALTER] FUNCTION|PROCEDURE ...`; null for any other batch.</summary>
        internal static SqlRoutine Parse(string batch)
        {
            batch = TSqlRewriter.DropSchema(batch);
            var masked = TSqlRewriter.Mask(batch);
            var head = Regex.Match(masked, @"^\s*CREATE\s+(?:OR\s+ALTER\s+)?(PROC|PROCEDURE|FUNCTION)\s+(?:\[(\w+)\]|(\w+))\s*", Options);
            if (!head.Success) return null;
            var name = head.Groups[2].Success ? head.Groups[2].Value : head.Groups[3].Value;
            return head.Groups[1].Value.StartsWith("PROC", StringComparison.OrdinalIgnoreCase)
                ? ParseProcedure(name, batch, masked, head.Index + head.Length)
                : ParseFunction(name, batch, masked, head.Index + head.Length);
        }

        // name @p type [= default] [OUTPUT], ... AS [BEGIN] body [END]
        private static SqlRoutine ParseProcedure(string name, string batch, string masked, int start)
        {
            var asKeyword = TSqlRewriter.FindTopLevel(masked, @"\bAS\b", start, masked.Length)
                ?? throw new InvalidOperationException($"Procedure {name} has no AS.");
            var parameters = TSqlRewriter.StripParentheses(batch[start..asKeyword.Index]);
            var body = batch[(asKeyword.Index + 2)..];
            var block = Regex.Match(TSqlRewriter.Mask(body), @"^\s*BEGIN\b(.*)\bEND\s*;?\s*$", Options);
            if (block.Success) body = body.Substring(block.Groups[1].Index, block.Groups[1].Length);
            return new SqlRoutine(name, true, ParseParameters(parameters), body);
        }

        // name(@p type, ...) RETURNS TABLE AS RETURN (SELECT ...) | RETURNS type AS BEGIN RETURN (expr) END
        private static SqlRoutine ParseFunction(string name, string batch, string masked, int start)
        {
            var close = TSqlRewriter.MatchingParenthesis(masked, start);
            var rest = masked[(close + 1)..];
            var body = Regex.Match(rest, @"^\s*RETURNS\s+TABLE\s+(?:WITH\s+[\w\s,]+?\s+)?AS\s+RETURN\b(.*?)\s*;?\s*$", Options);
            if (!body.Success) body = Regex.Match(rest, @"^\s*RETURNS\s+(?<type>\w+)(?:\s*\([^)]*\))?\s+(?:WITH\s+[\w\s,]+?\s+)?AS\s+BEGIN\s+RETURN\b(.*?)\s*;?\s*END\s*;?\s*$", Options);
            if (!body.Success) throw new InvalidOperationException($"Function {name} is neither `RETURNS TABLE AS RETURN (...)` nor `RETURNS type AS BEGIN RETURN (...) END`.");
            var text = TSqlRewriter.StripParentheses(batch.Substring(close + 1 + body.Groups[1].Index, body.Groups[1].Length));
            var type = body.Groups["type"];
            return new SqlRoutine(name, false, ParseParameters(batch[(start + 1)..close]), text, type.Success ? SqliteType(type.Value) : null);
        }

        // The SQLite type that holds a value of a T-SQL type as EF Core's SQLite provider stores it: dates, GUIDs and
        // text as TEXT.
        private static string SqliteType(string type) => type.ToLowerInvariant() switch
        {
            "int" or "bigint" or "smallint" or "bit" => "INTEGER",
            "decimal" or "numeric" => "NUMERIC",
            "float" => "REAL",
            _ => "TEXT",
        };

        private static List<SqlVariable> ParseParameters(string text) =>
            string.IsNullOrWhiteSpace(TSqlRewriter.Mask(text)) ? new List<SqlVariable>()
                : TSqlRewriter.SplitTopLevel(text, ',').Select(SqlVariable.Parse).ToList();
    }
}
