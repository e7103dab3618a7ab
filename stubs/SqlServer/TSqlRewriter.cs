// Stand-in for Microsoft SQL Server (see SqlServerStandIn): the short, explicit list of rewrites that carry the
// library's and dbo.sql's T-SQL to SQLite. Each works on code only: string literals and comments are masked first.
// EF Core's own SQLite SQL has none of these constructs and passes through unchanged.
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServer
{
    internal static class TSqlRewriter
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant;

        /// <summary>All rewrites of a command text, in order.</summary>
        internal static string Rewrite(string sql, IReadOnlyDictionary<string, SqlRoutine> functions) =>
            WithUpdate(Concatenation(UnicodePrefix(IsNull(DatePart(OffsetFetch(ExpandFunctions(DropSchema(sql), functions)))))));

        // [dbo]. and dbo. prefixes are dropped: SQLite has one schema.
        internal static string DropSchema(string sql) => Replace(sql, @"(?<![\w.\]""@#$])(?:\[dbo\]|dbo)\s*\.\s*(?=[\[\w])", _ => "");

        // OFFSET a ROWS [FETCH NEXT b ROWS ONLY] → LIMIT b OFFSET a.
        internal static string OffsetFetch(string sql) =>
            Replace(sql, @"\bOFFSET\s+([^;]+?)\s+ROWS?\b(?:\s+FETCH\s+(?:NEXT|FIRST)\s+([^;]+?)\s+ROWS?\s+ONLY\b)?",
                m => $"LIMIT {(m.Groups[2].Success ? "(" + m.Groups[2].Of(sql) + ")" : "-1")} OFFSET ({m.Groups[1].Of(sql)})");

        // ISNULL(a, b) → IFNULL(a, b): ISNULL is an operator keyword in SQLite.
        internal static string IsNull(string sql) => Replace(sql, @"(?<![\w@#$.""\]])ISNULL(?=\s*\()", _ => "IFNULL");

        // DATEADD(day, ...) / CONVERT(date, ...) → DATEADD('day', ...) / CONVERT('date', ...): the keyword becomes the
        // text argument of the function the stand-in registers.
        internal static string DatePart(string sql) => Replace(sql, @"(?<![\w@#$.""\]])(?:DATEADD|CONVERT)\s*\(\s*(\w+)(?=\s*,)",
            m => m.Value[..(m.Groups[1].Index - m.Index)] + "'" + m.Groups[1].Value + "'");

        // N'text' → 'text': SQLite strings are Unicode already.
        internal static string UnicodePrefix(string sql) => Replace(sql, @"(?<![\w@#$""\]])N(?=')", _ => "");

        // A + next to a quoted string literal ('%' + @p, @p + '%') → ||, SQLite's + being numeric only.
        internal static string Concatenation(string sql) => Replace(sql, @"(?<=')(\s*)\+(?!=)|\+(\s*)(?=')",
            m => m.Groups[1].Success ? m.Groups[1].Value + "||" : "||" + m.Groups[2].Value);

        // A call F(args) of a kept function → (body of F with each @parameter replaced by (argument)); a scalar
        // function's → CAST((body ...) AS type of its RETURNS), so the value compares as that type.
        internal static string ExpandFunctions(string sql, IReadOnlyDictionary<string, SqlRoutine> functions)
        {
            for (var expansions = 0; functions.Count > 0; expansions++)
            {
                var masked = Mask(sql);
                var call = Regex.Matches(masked, @"(?<![\w@#$.""])(?:\[(?<n>\w+)\]|(?<n>\w+))\s*\(", Options)
                    .FirstOrDefault(m => functions.ContainsKey(m.Groups["n"].Value));
                if (call == null) return sql;
                if (expansions == 1000) throw new InvalidOperationException("Function calls nest too deep (recursion?).");
                var function = functions[call.Groups["n"].Value];
                var open = call.Index + call.Length - 1;
                var close = MatchingParenthesis(masked, open);
                var args = SplitTopLevel(sql[(open + 1)..close], ',').Select(a => a.Trim()).ToList();
                var body = Replace(function.Body, @"(?<![\w@#$])@(\w+)", m =>
                {
                    var i = function.Parameters.FindIndex(p => p.Name.Equals(m.Groups[1].Value, StringComparison.OrdinalIgnoreCase));
                    return i < 0 ? m.Value : "(" + (i < args.Count && args[i].Length > 0 ? args[i] : "NULL") + ")";
                });
                body = function.ReturnType == null ? "(" + body + ")" : $"CAST(({body}) AS {function.ReturnType})";
                sql = sql[..call.Index] + body + sql[(close + 1)..];
            }
            return sql;
        }

        // WITH x AS (SELECT ... FROM T AS a ...) UPDATE x SET ... → UPDATE T SET ... WHERE _rowid_ IN (SELECT a._rowid_ FROM T AS a ...).
        internal static string WithUpdate(string sql)
        {
            var masked = Mask(sql);
            var head = Regex.Match(masked, @"^\s*WITH\s+(\S+?)\s+AS\s*\(", Options);
            if (!head.Success) return sql;
            var close = MatchingParenthesis(masked, head.Index + head.Length - 1);
            var update = Regex.Match(masked[(close + 1)..], @"^\s*UPDATE\s+(\S+)\s+SET\b(.*?)[\s;]*$", Options);
            if (!update.Success || Unquote(update.Groups[1].Value) != Unquote(head.Groups[1].Value)) return sql;
            var from = FindTopLevel(masked, @"\bFROM\s+([\[""]?\w+[\]""]?)(?:\s+AS\s+([\[""]?\w+[\]""]?))?", head.Index + head.Length, close)
                ?? throw new InvalidOperationException("WITH ... UPDATE: the SELECT has no FROM.");
            var alias = from.Groups[from.Groups[2].Success ? 2 : 1].Value;
            return $"UPDATE {from.Groups[1].Value} SET{sql.Substring(close + 1 + update.Groups[2].Index, update.Groups[2].Length)} " +
                   $"WHERE _rowid_ IN (SELECT {alias}._rowid_ {sql[from.Index..close]})";
        }

        /// <summary>A copy of sql of the same length where string literal contents are \u0001 and comments are blanks.</summary>
        internal static string Mask(string sql)
        {
            var masked = sql.ToCharArray();
            for (var i = 0; i < masked.Length; i++)
            {
                if (sql[i] == '\'')
                {
                    for (i++; i < sql.Length && !(sql[i] == '\'' && (i + 1 == sql.Length || sql[i + 1] != '\'')); i++)
                    {
                        masked[i] = '\u0001';
                        if (sql[i] == '\'') masked[++i] = '\u0001';
                    }
                }
                else if (sql[i] == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    for (; i < sql.Length && sql[i] != '\n'; i++) masked[i] = ' ';
                }
                else if (sql[i] == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                {
                    var end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    for (end = end < 0 ? sql.Length : end + 2; i < end; i++) masked[i] = ' ';
                    i--;
                }
            }
            return new string(masked);
        }

        /// <summary>Replaces each match of pattern found in the code of sql (the match is of the masked text: see Of).</summary>
        internal static string Replace(string sql, string pattern, Func<Match, string> replacement)
        {
            var result = new StringBuilder();
            var last = 0;
            foreach (Match m in Regex.Matches(Mask(sql), pattern, Options))
            {
                result.Append(sql, last, m.Index - last).Append(replacement(m));
                last = m.Index + m.Length;
            }
            return result.Append(sql, last, sql.Length - last).ToString();
        }

        /// <summary>The first match of pattern in masked[start..end] outside any parentheses, or null.</summary>
        internal static Match FindTopLevel(string masked, string pattern, int start, int end)
        {
            foreach (Match m in new Regex(pattern, Options).Matches(masked[..end], start))
            {
                var depth = 0;
                for (var i = start; i < m.Index; i++) depth += masked[i] == '(' ? 1 : masked[i] == ')' ? -1 : 0;
                if (depth == 0) return m;
            }
            return null;
        }

        internal static int MatchingParenthesis(string masked, int open)
        {
            for (int i = open, depth = 0; i < masked.Length; i++)
            {
                depth += masked[i] == '(' ? 1 : masked[i] == ')' ? -1 : 0;
                if (depth == 0) return i;
            }
            throw new InvalidOperationException("Unbalanced parentheses in: " + masked);
        }

        /// <summary>The parts of text between separators that stand outside parentheses, literals and comments.</summary>
        internal static List<string> SplitTopLevel(string text, char separator)
        {
            var masked = Mask(text);
            var parts = new List<string>();
            for (int i = 0, start = 0, depth = 0; i <= text.Length; i++)
            {
                if (i == text.Length || (masked[i] == separator && depth == 0))
                {
                    parts.Add(text[start..i]);
                    start = i + 1;
                }
                else depth += masked[i] == '(' ? 1 : masked[i] == ')' ? -1 : 0;
            }
            return parts;
        }

        /// <summary>text trimmed, without parentheses that enclose all of it.</summary>
        internal static string StripParentheses(string text)
        {
            text = text.Trim();
            while (text.StartsWith('(') && MatchingParenthesis(Mask(text), 0) == text.Length - 1) text = text[1..^1].Trim();
            return text;
        }

        /// <summary>The original text of a group matched in the masked text.</summary>
        internal static string Of(this Group group, string sql) => sql.Substring(group.Index, group.Length);

        internal static string Unquote(string name) => name.Trim('[', ']', '"').ToLowerInvariant();
    }
}
