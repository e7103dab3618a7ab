/*
 * Turns a grid request's filters, searches, sort and paging into three SQL strings over one table
 * source: a page of rows, a total count, and per-value counts of one summary column. Request field
 * names reach the SQL only after matching a public property of T case-insensitively, and every
 * filter or search value goes into a shared DynamicParameters bag under a generated name.
 * CreateSqlStatement runs first on each call, because it replaces the bag that AddParameter fills
 * while the where clause is built.
 */
using Dapper;
using valdaRia.Domain.Core.Extensions;
using valdaRia.Domain.Core.ViewModels;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text;

namespace valdaRia.Core.Data.Repository;

public class SyncfusionDataAdapter<T> where T : class
{
    /// <summary>
    /// Public properties of T, read once per instance; their names are the only field names allowed
    /// into sort, filter and search text.
    /// </summary>
    protected PropertyInfo[] Properties;
    protected string[] PropertyNames;
    protected Type Type;
    /// <summary>
    /// Suffix for the next parameter name; it is never reset, so names keep rising across calls on
    /// one instance.
    /// </summary>
    private int parameterCount;
    private DynamicParameters parameters;

    public SyncfusionDataAdapter()
    {
        Type = typeof(T);
        Properties = Type.GetProperties();
        PropertyNames = Properties.Select(s => s.Name).ToArray();
    }

    /// <summary>
    /// All three statements share the same FROM and WHERE text, so the count and summary use the
    /// paged rows' filter. Example: from "T", preCondition "A=1", no filters, Skip 20 and Take 10
    /// give "SELECT * FROM T WHERE (A=1) AND 1=1 ORDER BY Id OFFSET 20 ROWS FETCH NEXT 10 ROWS
    /// ONLY" when Id is T's first property.
    /// </summary>
    public string[] CreateSqlStatement(
        string from,
        [NotNull]
        SyncfusionDataAdapterRequest adapterRequest,
        out DynamicParameters parameters,
        string select = "*",
        string preCondition = "")
    {
        this.parameters = new DynamicParameters();
        parameters = this.parameters;
        var whereStatement = CreateWhereStatement(adapterRequest);
        var orderByStatement = CreateOrderByStatement(adapterRequest);
        var paginateStatement = CreatePaginateStatement(adapterRequest);
        if (!string.IsNullOrEmpty(preCondition))
        {
            preCondition = $"({preCondition}) AND ";
        }

        // Doubling ] keeps the summary column name inside its [ ] quoting.
        var summaryColumn = adapterRequest.IncludePropertySummary?.Replace("]", "]]");

        return [
            $"SELECT {select} FROM {from} WHERE {preCondition}{whereStatement} ORDER BY {orderByStatement} {paginateStatement}",
            $"SELECT COUNT(1) FROM {from} WHERE {preCondition}{whereStatement}",
            $"SELECT [{summaryColumn}] [Key], COUNT(1) [Count] FROM {from} WHERE {preCondition}{whereStatement} GROUP BY [{summaryColumn}]"
        ];
    }

    private static string CreatePaginateStatement(SyncfusionDataAdapterRequest adapterRequest)
    {
        return $"OFFSET {adapterRequest.Skip} ROWS FETCH NEXT {adapterRequest.Take} ROWS ONLY";
    }

    private string CreateOrderByStatement(SyncfusionDataAdapterRequest adapterRequest)
    {
        // With no sort given, T's first property as reflection lists it becomes the order column,
        // so T needs at least one public property.
        if (adapterRequest.Sorted == null)
        {
            return PropertyNames[0];
        }
        // Sort names that match no property of T are dropped; with none left, the first property
        // is used as with no sort.
        var orderBy = string.Join(",", adapterRequest.Sorted
            .Select(s => new SyncfusionDataAdapterSort
            {
                Name = PropertyName(s.Name),
                Direction = s.Direction
            })
            .Where(w => w.Name != null)
            .Select(s => s.ToString(PropertyName(s.Name)) ?? ""));
        return orderBy == string.Empty ? PropertyNames[0] : orderBy;
    }

    /// <summary>
    /// Starts from "1=1", appends " AND (...)" once for the where items and once for the search,
    /// then strips the leading "1=1 AND ". Where items join with AND, and search terms across all
    /// keys and fields join with OR. Example: one plain filter N on a known field and one search
    /// key over two known fields S1 and S2 give "((N)) AND ((S1) OR (S2))".
    /// </summary>
    protected string CreateWhereStatement(SyncfusionDataAdapterRequest adapterRequest)
    {
        var whereStatement = new StringBuilder("1=1");
        // Empty lists also fall through and add nothing, leaving "1=1".
        if (adapterRequest.Where == null && adapterRequest.Search == null)
        {
            return whereStatement.ToString();
        }

        if (adapterRequest.Where?.Any() ?? false)
        {
            List<string> statements = new();
            foreach (var predicate in adapterRequest.Where!)
            {
                if (predicate.IsComplex)
                {
                    List<string> groupStatements = new();
                    foreach (var item in predicate.Predicates!)
                    {
                        // A group with no known field adds no condition.
                        var statement = CreateWhereStatement(item);
                        if (statement != string.Empty)
                        {
                            groupStatements.Add($"({statement})");
                        }
                    }

                    if (groupStatements.Count > 0)
                    {
                        statements.Add($"({string.Join($" {SqlCondition(predicate.Condition)} ", groupStatements)})");
                    }
                }
                else
                {
                    // A plain predicate adds its own condition.
                    var statement = CreateWhereStatement(predicate);
                    if (statement != string.Empty)
                    {
                        statements.Add(statement);
                    }
                }
            }

            if (statements.Count > 0)
            {
                whereStatement.Append($" AND ({string.Join(" AND ", statements)})");
            }
        }

        if (adapterRequest.Search?.Any() ?? false)
        {
            const string or = " OR ";
            var search = new StringBuilder();
            bool pass = false;
            foreach (var searchItem in adapterRequest.Search!)
            {
                // One parameter per search key, shared by all its fields and added even when none
                // of them match T.
                var parameter = AddParameter(searchItem.Key);
                foreach (var item in searchItem.Fields)
                {
                    var propertyName = PropertyName(item);
                    if (propertyName == null)
                    {
                        continue;
                    }
                    // pass marks that a term was already written, so OR goes only between terms.
                    if (pass)
                    {
                        search.Append(or);
                    }
                    search.Append($"({searchItem.ToString(propertyName, parameter)})");
                    pass = true;
                }
            }
            if (pass)
            {
                whereStatement.Append($" AND ({search})");
            }
        }
        
        // Removes the eight characters of "1=1 AND ", so the result starts with the first filter
        // group; with no filter added, "1=1" stays.
        if (whereStatement.Length > 3)
        {
            whereStatement.Remove(0, 8);
        }
        return whereStatement.ToString();
    }

    /// <summary>
    /// Fields unknown to T are left out, and a predicate or group with none known produces an
    /// empty string, so they never reach the SQL text.
    /// </summary>
    protected string CreateWhereStatement(SyncfusionDataAdapterPredicate predicate)
    {
        if (predicate.IsComplex)
        {
            List<string> statements = [];
            // Only one level is read here: each child is rendered as a leaf from its own Field and
            // Value, and the children are joined by the group's condition.
            foreach (var item in predicate!.Predicates!)
            {
                var propertyName = PropertyName(item.Field);
                if (propertyName == null)
                {
                    continue;
                }

                // The parameter is added only once the field is known, so dropped fields add no
                // parameter.
                var parameter = AddParameter(item.Value);
                statements.Add($"({item.ToString(propertyName, parameter)})");
            }

            return statements.Count == 0 ? string.Empty : $"({string.Join($" {SqlCondition(predicate.Condition)} ", statements)})";
        }
        else
        {
            var propertyName = PropertyName(predicate.Field);
            if (propertyName == null)
            {
                return string.Empty;
            }

            var parameter = AddParameter(predicate.Value!);
            return $"({predicate.ToString(propertyName!, parameter)})";
        }
    }

    /// <summary>
    /// Maps a request name to T's spelling by lowercase comparison, e.g. "customername" gives
    /// "CustomerName"; null, empty or no match gives null, which callers treat as skip.
    /// </summary>
    protected string? PropertyName(string? name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }
        return PropertyNames.FirstOrDefault(f => f.ToLower() == name.ToLower());
    }

    private string AddParameter(string value)
    {
        var name = $"params_{parameterCount++}";
        parameters.Add(name, value);
        return name;
    }

    private static string SqlCondition(object? condition)
    {
        // Any condition other than "or" in any letter case, null included, means AND.
        return string.Equals(condition?.ToString(), "or", StringComparison.OrdinalIgnoreCase) ? "OR" : "AND";
    }
}
