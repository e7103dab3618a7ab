// Stand-in for Microsoft SQL Server (see SqlServerStandIn): a declared T-SQL variable or routine parameter,
// `@Name type [= Default] [OUTPUT]`, and the conversion of a value to its declared type.
using System.Globalization;
using System.Text.RegularExpressions;

namespace SqlServer
{
    internal sealed record SqlVariable(string Name, string Type, string Default, bool IsOutput)
    {
        /// <summary>Reads one declaration; Default is the original text of the default expression, if any.</summary>
        internal static SqlVariable Parse(string sql)
        {
            var m = Regex.Match(TSqlRewriter.Mask(sql), @"^\s*@(\w+)\s+(?:AS\s+)?(\w+)(?:\s*\([^)]*\))?(?:\s*=\s*(.*?))?(?:\s+(OUT|OUTPUT))?(?:\s+READONLY)?\s*$",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!m.Success) throw new InvalidOperationException($"Can't read the declaration '{sql.Trim()}'.");
            return new SqlVariable(m.Groups[1].Value, m.Groups[2].Value.ToLowerInvariant(),
                m.Groups[3].Success ? sql.Substring(m.Groups[3].Index, m.Groups[3].Length) : null, m.Groups[4].Success);
        }

        /// <summary>The value as SQL Server holds it in a variable of this type (what SqlClient hands back for it).</summary>
        internal object Convert(object value)
        {
            if (value is null or DBNull) return null;
            var c = CultureInfo.InvariantCulture;
            var text = value as string;
            return Type switch
            {
                "int" => System.Convert.ToInt32(value, c),
                "bigint" => System.Convert.ToInt64(value, c),
                "smallint" => System.Convert.ToInt16(value, c),
                "bit" => text != null && long.TryParse(text, out var n) ? n != 0 : System.Convert.ToBoolean(value, c),
                "decimal" or "numeric" => System.Convert.ToDecimal(value, c),
                "float" => System.Convert.ToDouble(value, c),
                "date" => ToDateTime(value).Date,
                "datetime" or "datetime2" or "smalldatetime" => ToDateTime(value),
                "uniqueidentifier" => value is Guid ? value : Guid.Parse(value.ToString()),
                "char" or "varchar" or "nchar" or "nvarchar" or "text" or "ntext" => text ?? System.Convert.ToString(value, c),
                _ => value,
            };
        }

        // SQL Server reads '' as 1900-01-01.
        private static DateTime ToDateTime(object value) => value switch
        {
            DateTime d => d,
            string s when s.Trim().Length == 0 => new DateTime(1900, 1, 1),
            _ => DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture),
        };
    }
}
