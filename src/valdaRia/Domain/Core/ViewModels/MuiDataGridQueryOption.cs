using System.Collections;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using Dapper;
using Newtonsoft.Json.Linq;

namespace valdaRia.Domain.Core.ViewModels
{
    /// <summary>
    /// The request of an MUI DataGrid in server mode (Page is 0-based) and the SQL built from it.
    /// Filter items and sort fields reach the SQL text only when they name a property of the row
    /// type T (any case); every value goes in as a parameter.
    /// </summary>
    public class MuiDataGridQueryOption
    {
        private static readonly string[] DateOperators = ["is", "not", "after", "onorafter", "before", "onorbefore"];

        public int Page { get; set; }

        public int PageSize { get; set; }

        public List<MuiDataGridSortItem> SortModel { get; set => field = value ?? []; } = [];

        public MuiDataGridFilterModel FilterModel { get; set => field = value ?? new(); } = new();

        public PagingViewModel ToPagingViewModel() => new(PageSize, (int)Math.Min(Offset, int.MaxValue));

        private long Offset => Math.Max(0L, (long)Page * PageSize);

        /// <summary>
        /// SELECT [DISTINCT] selectColumns FROM tableName WHERE whereCondition, wrapped so that the
        /// grid's filters, quick filter, order and page apply to the projected columns, which are
        /// T's properties (aliases included). A filter on a property of T that the projection
        /// leaves out (e.g. a date column of the table under a distinct dropdown list) is applied
        /// to the table, before the projection. With no applicable sort item the rows are ordered
        /// by defaultSortField (a column or the alias given to it).
        /// </summary>
        public MuiDataGridSqlStatement<T> CreateSqlStatement<T>(string tableName, string defaultSortField,
            string selectColumns = "*", string whereCondition = "", bool distinct = false)
            => Build<T>(tableName, defaultSortField, selectColumns, whereCondition, distinct, new DynamicParameters());

        /// <summary>
        /// As CreateSqlStatement, adding the grid's parameters to the caller's (which the
        /// table-valued function or the condition use).
        /// </summary>
        public MuiDataGridSqlStatement<T> CreateSqlStatementParams<T>(string tableName, string defaultSortField,
            string selectColumns, string whereCondition, DynamicParameters parameters)
            => Build<T>(tableName, defaultSortField, selectColumns, whereCondition, false, parameters ?? new DynamicParameters());

        /// <summary>
        /// A stored procedure run with the caller's parameters; it returns the page rows and then
        /// the total.
        /// </summary>
        public MuiDataGridSqlStatement<T> CreateProcedureStatement<T>(string procedure, DynamicParameters parameters)
            => new() { DataQuery = procedure, QueryParameters = parameters ?? new DynamicParameters(), CommandType = CommandType.StoredProcedure };

        /// <summary>
        /// For each isAnyOf item on a field of fieldToParameter, adds the named parameter holding
        /// the item's values joined by the separator, e.g. "A,B". Items without values add nothing.
        /// </summary>
        public void AddArrayFilterParameters(DynamicParameters parameters, Dictionary<string, string> fieldToParameter, string separator = ",")
        {
            foreach (var item in FilterModel.Items)
            {
                if (string.Equals(item.Operator, "isAnyOf", StringComparison.OrdinalIgnoreCase)
                    && item.Field != null && fieldToParameter.TryGetValue(item.Field, out var name)
                    && Values(item.Value) is { Count: > 0 } values)
                {
                    parameters.Add(name, string.Join(separator, values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture))));
                }
            }
        }

        private MuiDataGridSqlStatement<T> Build<T>(string table, string defaultSortField, string selectColumns,
            string whereCondition, bool distinct, DynamicParameters parameters)
        {
            var select = string.IsNullOrWhiteSpace(selectColumns) ? "*" : selectColumns.Trim();
            var projection = Projection(select);
            bool Projected(string name) => projection == null || projection.Any(c => c.Alias.Equals(name, StringComparison.OrdinalIgnoreCase));
            var properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            PropertyInfo? Property(string? name) => properties.FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

            var inner = new List<string>();
            var outer = new List<string>();
            if (!string.IsNullOrWhiteSpace(whereCondition))
            {
                inner.Add($"({whereCondition})");
            }

            for (var i = 0; i < FilterModel.Items.Count; i++)
            {
                var property = Property(FilterModel.Items[i].Field);
                var condition = property == null ? null : Condition(FilterModel.Items[i], property, $"f{i}", parameters);
                if (condition != null)
                {
                    (Projected(property!.Name) ? outer : inner).Add($"({condition})");
                }
            }

            // Quick filter: every word has to occur in at least one projected string column.
            var searchable = properties.Where(p => p.PropertyType == typeof(string) && Projected(p.Name)).ToList();
            var words = FilterModel.QuickFilterValues.Where(w => !string.IsNullOrWhiteSpace(w)).ToList();
            for (var i = 0; i < words.Count && searchable.Count > 0; i++)
            {
                parameters.Add($"q{i}", $"%{EscapeLike(words[i].Trim())}%");
                outer.Add($"({string.Join(" OR ", searchable.Select(p => $"[{p.Name}] LIKE @q{i} ESCAPE '\\'"))})");
            }

            var order = SortModel
                .Select(s => (Property: Property(s.Field), Descending: string.Equals(s.Sort, "desc", StringComparison.OrdinalIgnoreCase)))
                .Where(s => s.Property != null && Projected(s.Property.Name))
                .Select(s => $"[{s.Property!.Name}] {(s.Descending ? "DESC" : "ASC")}")
                .ToList();
            if (order.Count == 0)
            {
                order.Add(DefaultSort(defaultSortField, projection));
            }

            var rows = $"SELECT * FROM (SELECT {(distinct ? "DISTINCT " : "")}{select} FROM {table}{Where(inner)}) x{Where(outer)}";
            var data = $"{rows} ORDER BY {string.Join(", ", order)}";
            if (PageSize > 0)
            {
                parameters.Add("Offset", (int)Math.Min(Offset, int.MaxValue), DbType.Int32);
                parameters.Add("PageSize", PageSize, DbType.Int32);
                data += " OFFSET @Offset ROWS FETCH NEXT @PageSize ROWS ONLY";
            }

            return new MuiDataGridSqlStatement<T>
            {
                DataQuery = data,
                TotalRowQuery = $"SELECT COUNT(1) FROM ({rows}) t",
                QueryParameters = parameters
            };
        }

        private static string Where(List<string> conditions) => conditions.Count == 0 ? "" : " WHERE " + string.Join(" AND ", conditions);

        /// <summary>
        /// The SQL for one filter item on the column of a property, or null when the item does not
        /// filter (no value, an operator MUI does not send, a value the column's type can't hold).
        /// </summary>
        private static string? Condition(MuiDataGridFilterItem item, PropertyInfo property, string name, DynamicParameters parameters)
        {
            var column = $"[{property.Name}]";
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            var op = item.Operator?.ToLowerInvariant();
            switch (op)
            {
                case "isempty":
                    return type == typeof(string) ? $"{column} IS NULL OR {column} = ''" : $"{column} IS NULL";
                case "isnotempty":
                    return type == typeof(string) ? $"{column} IS NOT NULL AND {column} <> ''" : $"{column} IS NOT NULL";
                case "isanyof":
                    var values = Values(item.Value).Select(v => Coerce(v, type)).Where(v => v != null).ToList();
                    for (var j = 0; j < values.Count; j++)
                    {
                        parameters.Add($"{name}_{j}", values[j]);
                    }
                    return values.Count == 0 ? null : $"{column} IN ({string.Join(", ", values.Select((_, j) => $"@{name}_{j}"))})";
            }

            var value = Scalar(item.Value);
            if (value == null || value is string { Length: 0 })
            {
                return null;
            }

            var pattern = op switch
            {
                "contains" => "%{0}%",
                "startswith" => "{0}%",
                "endswith" => "%{0}",
                _ => null
            };
            if (pattern != null)
            {
                parameters.Add(name, string.Format(pattern, EscapeLike(Convert.ToString(value, CultureInfo.InvariantCulture)!)));
                return $"{column} LIKE @{name} ESCAPE '\\'";
            }

            var comparison = op switch
            {
                "equals" or "is" or "=" => "=",
                "not" or "!=" => "<>",
                "after" or ">" => ">",
                "onorafter" or ">=" => ">=",
                "before" or "<" => "<",
                "onorbefore" or "<=" => "<=",
                _ => null
            };
            if (comparison == null)
            {
                return null;
            }

            if (TryDate(value, type, DateOperators.Contains(op), out var date))
            {
                // A date without a time covers its whole day, a date-time its minute: the column is
                // compared with [start, end).
                var span = date.TimeOfDay == TimeSpan.Zero ? TimeSpan.FromDays(1) : TimeSpan.FromMinutes(1);
                var start = new DateTime(date.Ticks - date.Ticks % span.Ticks, date.Kind);
                parameters.Add(name, start);
                parameters.Add($"{name}_end", start + span);
                return comparison switch
                {
                    "=" => $"{column} >= @{name} AND {column} < @{name}_end",
                    "<>" => $"{column} < @{name} OR {column} >= @{name}_end",
                    ">" => $"{column} >= @{name}_end",
                    ">=" => $"{column} >= @{name}",
                    "<" => $"{column} < @{name}",
                    _ => $"{column} < @{name}_end"
                };
            }

            var coerced = Coerce(value, type);
            if (coerced == null)
            {
                return null;
            }
            parameters.Add(name, coerced);
            return $"{column} {comparison} @{name}";
        }

        /// <summary>
        /// A DateTime value is a date; a string is one only for the date operators, on a column that
        /// is not text, when it parses (ISO "yyyy-MM-dd..." or any invariant form on a date column).
        /// </summary>
        private static bool TryDate(object value, Type type, bool dateOperator, out DateTime date)
        {
            date = value as DateTime? ?? default;
            if (value is DateTime)
            {
                return true;
            }
            var dateColumn = type == typeof(DateTime);
            return dateOperator && value is string text && type != typeof(string)
                && (dateColumn || Regex.IsMatch(text, @"^\d{4}-\d{2}-\d{2}"))
                && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date);
        }

        /// <summary>
        /// The value as the column's type, so it compares as a number, a date, a flag, ...; null when
        /// it can't be one.
        /// </summary>
        private static object? Coerce(object value, Type type)
        {
            if (type == typeof(string))
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (value is not string text || type == typeof(object))
            {
                return value;
            }
            try
            {
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException)
            {
                return null;
            }
        }

        /// <summary>
        /// The non-empty values of an isAnyOf item: from a JArray, any other list, or one value.
        /// </summary>
        private static List<object> Values(object? value)
        {
            IEnumerable<object?> values = value switch
            {
                null => [],
                string or JValue => [value],
                IEnumerable list => list.Cast<object?>(),
                _ => [value]
            };
            return values.Select(Scalar).Where(v => v != null && v is not string { Length: 0 }).ToList()!;
        }

        private static object? Scalar(object? value) => value switch
        {
            JValue token => token.Value,
            JToken token => token.ToString(),
            _ => value
        };

        /// <summary>
        /// Makes %, _, [ and the escape character itself literal in a LIKE pattern (ESCAPE '\').
        /// </summary>
        private static string EscapeLike(string text) =>
            text.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_").Replace("[", "\\[");

        /// <summary>
        /// The output columns of a select list as (source, alias): "[CompanyCode] [Code]" gives
        /// (CompanyCode, Code), "SellerName" gives (SellerName, SellerName). Null when the list
        /// has a "*", i.e. every column of the source is projected.
        /// </summary>
        private static List<(string Source, string Alias)>? Projection(string select)
        {
            var columns = new List<(string Source, string Alias)>();
            // A comma inside the brackets of a function call does not separate columns.
            foreach (var part in Regex.Split(select, @",(?![^(]*\))").Select(p => p.Trim()))
            {
                var alias = Regex.Match(part, @"(\[[^\]]*\]|\w+)$");
                if (part.EndsWith('*') || !alias.Success)
                {
                    return null;
                }
                var source = Regex.Replace(part[..alias.Index], @"\s+AS\s*$", "", RegexOptions.IgnoreCase).Trim();
                columns.Add((Unbracket(source.Length == 0 || source.EndsWith('.') ? alias.Value : source), Unbracket(alias.Value)));
            }
            return columns;
        }

        private static string Unbracket(string name) =>
            name.StartsWith('[') && name.EndsWith(']') ? name[1..^1].Replace("]]", "]") : name;

        /// <summary>
        /// The default order: the projected column named by defaultSortField, or aliased from it
        /// ("CompanyCode" orders "[CompanyCode] [Code]" by [Code]); else the first column.
        /// </summary>
        private static string DefaultSort(string defaultSortField, List<(string Source, string Alias)>? projection)
        {
            var name = Unbracket(defaultSortField?.Trim() ?? "");
            if (projection != null)
            {
                name = projection.FirstOrDefault(c => c.Alias.Equals(name, StringComparison.OrdinalIgnoreCase)).Alias
                    ?? projection.FirstOrDefault(c => c.Source.Equals(name, StringComparison.OrdinalIgnoreCase)).Alias
                    ?? projection[0].Alias;
            }
            return name.Length == 0 ? "(SELECT NULL)" : $"[{name.Replace("]", "]]")}] ASC";
        }
    }
}
