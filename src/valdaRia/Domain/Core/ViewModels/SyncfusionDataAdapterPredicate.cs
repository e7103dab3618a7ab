namespace valdaRia.Domain.Core.ViewModels
{
    /// <summary>
    /// A Syncfusion filter: either a group (IsComplex, its Predicates joined by Condition "and" or
    /// "or") or one column test (Field, Operator, Value).
    /// </summary>
    public class SyncfusionDataAdapterPredicate
    {
        public bool IsComplex { get; set; }

        public string? Condition { get; set; }

        public List<SyncfusionDataAdapterPredicate>? Predicates { get; set; }

        public string? Field { get; set; }

        public string? Operator { get; set; }

        public string? Value { get; set; }

        /// <summary>
        /// The condition for one column, the value taken from the named parameter, e.g.
        /// "[DocumentNo] = @params_0".
        /// </summary>
        public string ToString(string propertyName, string parameterName)
        {
            return ColumnCondition(Operator, propertyName, parameterName, Value == null);
        }

        /// <summary>
        /// The SQL for one of the operators the grid sends (equal, notequal, lessthan,
        /// lessthanorequal, greaterthan, greaterthanorequal, startswith, endswith, contains; any
        /// case). The parameter holds the raw value, so LIKE patterns are built around it. A null
        /// value tests for NULL with equal and notequal.
        /// </summary>
        internal static string ColumnCondition(string? op, string propertyName, string parameterName, bool valueIsNull)
        {
            var column = $"[{propertyName.Replace("]", "]]")}]";
            var parameter = "@" + parameterName.TrimStart('@');
            return op?.ToLowerInvariant() switch
            {
                "equal" when valueIsNull => $"{column} IS NULL",
                "notequal" when valueIsNull => $"{column} IS NOT NULL",
                "equal" => $"{column} = {parameter}",
                "notequal" => $"{column} <> {parameter}",
                "lessthan" => $"{column} < {parameter}",
                "lessthanorequal" => $"{column} <= {parameter}",
                "greaterthan" => $"{column} > {parameter}",
                "greaterthanorequal" => $"{column} >= {parameter}",
                "startswith" => $"{column} LIKE {parameter} + '%'",
                "endswith" => $"{column} LIKE '%' + {parameter}",
                "contains" => $"{column} LIKE '%' + {parameter} + '%'",
                _ => throw new NotSupportedException($"The grid filter operator '{op}' is not supported.")
            };
        }
    }
}
