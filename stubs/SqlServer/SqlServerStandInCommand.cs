// Stand-in for Microsoft SQL Server (see SqlServerStandIn): a command of the stand-in. It binds any DbParameter by
// name, evaluates leading DECLARE / SET / `.param set` statements, runs kept procedures, applies the rewrites and
// hands the rest to a SqliteCommand, whose reader gives one result set per SELECT (read through SqlServerStandInDataReader).
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    public class SqlServerStandInCommand : DbCommand
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private static readonly Regex ParamSet = new(@"\G\s*\.param\s+set\s+@(\w+)\s+([^\r\n]*)", Options);
        private static readonly Regex SetOption = new(@"\G\s*SET\s+\w+\s+(?:ON|OFF)\s*;?", Options);
        private static readonly Regex Assignment = new(@"\G\s*(?:DECLARE\s|SET\s+@|SELECT\s+@\w+\s*=)", Options);
        private readonly SqlServerStandInParameterCollection _parameters = new();
        private SqlServerStandIn _standIn;
        private SqliteCommand _inner;

        internal SqlServerStandInCommand(SqlServerStandIn standIn) => _standIn = standIn;

        public override string CommandText { get; set; } = string.Empty;
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        /// <summary>
        /// Left at its default, None, unlike SqlCommand, whose UpdatedRowSource starts as Both.
        /// </summary>
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get => _standIn; set => _standIn = (SqlServerStandIn)value; }
        protected override DbParameterCollection DbParameterCollection => _parameters;
        protected override DbTransaction DbTransaction { get; set; }

        /// <summary>
        /// Does nothing in this stub, while SqlCommand's Cancel tries to stop a command that is
        /// running on the server.
        /// </summary>
        public override void Cancel() { }
        /// <summary>
        /// Does nothing in this stub, unlike SqlCommand, which prepares the command on the server.
        /// </summary>
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => new SqlServerStandInParameter();
        public override int ExecuteNonQuery() => Build().ExecuteNonQuery();
        public override object ExecuteScalar() => Build().ExecuteScalar();

        // CloseConnection would close the SQLite connection and lose the database: the reader closes the stand-in instead.
        // The reader types each column once, as SqlDataReader does (SqlServerStandInDataReader).
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) =>
            new SqlServerStandInDataReader(Build().ExecuteReader(behavior & ~CommandBehavior.CloseConnection),
                behavior.HasFlag(CommandBehavior.CloseConnection) ? _standIn : null);

        protected override void Dispose(bool disposing)
        {
            if (disposing) _inner?.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>The SqliteCommand that runs this one: procedure called, prologue evaluated, text rewritten, parameters bound.</summary>
        private SqliteCommand Build()
        {
            if (_standIn.State != ConnectionState.Open) throw new InvalidOperationException("The command needs an open connection.");
            var scope = new Scope();
            foreach (DbParameter p in _parameters)
                if (p.Direction != ParameterDirection.ReturnValue) scope.Set(Bare(p.ParameterName), p.Value);
            string sql;
            if (CommandType == CommandType.StoredProcedure)
            {
                var procedure = FindProcedure(CommandText);
                sql = Call(procedure, NamedArguments(procedure), out scope);
            }
            else
            {
                sql = TSqlRewriter.DropSchema(RunPrologue(CommandText, scope));
                var call = Regex.Match(TSqlRewriter.Mask(sql), @"^\s*(EXEC(?:UTE)?\s+)?(?:\[(?<n>\w+)\]|(?<n>\w+))(?<args>(?:\s.*?)?)\s*;?\s*$", Options);
                if (call.Success && (call.Groups[1].Success || _standIn.Procedures.ContainsKey(call.Groups["n"].Value)))
                {
                    var procedure = FindProcedure(call.Groups["n"].Value);
                    sql = Call(procedure, PositionalArguments(procedure, call.Groups["args"].Of(sql), scope), out scope);
                }
            }
            _inner?.Dispose();
            return _inner = Sqlite(TSqlRewriter.Rewrite(sql, _standIn.Functions), scope);
        }

        private SqlRoutine FindProcedure(string name) =>
            _standIn.Procedures.TryGetValue(TSqlRewriter.Unquote(TSqlRewriter.DropSchema(name).Trim()), out var procedure)
                ? procedure : throw new InvalidOperationException($"Could not find stored procedure '{name}'.");

        // CommandType.StoredProcedure: the command's parameters by name (@ optional, case ignored).
        private List<(SqlVariable Declared, object Value, DbParameter Output)> NamedArguments(SqlRoutine procedure)
        {
            var arguments = new List<(SqlVariable, object, DbParameter)>();
            foreach (DbParameter p in _parameters)
            {
                // A ReturnValue parameter is skipped here and never given a value, whereas
                // SqlCommand fills it with the procedure's return status.
                if (p.Direction == ParameterDirection.ReturnValue) continue;
                // An unknown parameter name throws InvalidOperationException here, where
                // SqlCommand raises a SqlException from the server.
                var declared = procedure.Parameters.Find(v => Same(v.Name, Bare(p.ParameterName)))
                    ?? throw new InvalidOperationException($"@{Bare(p.ParameterName)} is not a parameter for procedure {procedure.Name}.");
                var isOutput = p.Direction is ParameterDirection.Output or ParameterDirection.InputOutput;
                arguments.Add((declared, p.Direction == ParameterDirection.Output ? null : p.Value, isOutput ? p : null));
            }
            return arguments;
        }

        // EXEC name a, b, @x OUTPUT: arguments by position.
        private List<(SqlVariable Declared, object Value, DbParameter Output)> PositionalArguments(SqlRoutine procedure, string text, Scope caller)
        {
            var arguments = new List<(SqlVariable, object, DbParameter)>();
            if (string.IsNullOrWhiteSpace(TSqlRewriter.Mask(text))) return arguments;
            var position = 0;
            foreach (var argument in TSqlRewriter.SplitTopLevel(text, ','))
            {
                var m = Regex.Match(TSqlRewriter.Mask(argument), @"^\s*(.*?)(?:\s+(OUT|OUTPUT))?\s*$", Options);
                var declared = procedure.Parameters.ElementAtOrDefault(position++)
                    ?? throw new InvalidOperationException($"Procedure {procedure.Name} has too many arguments.");
                var expression = m.Groups[1].Of(argument);
                var variable = Regex.Match(expression, @"^@(\w+)$");
                var value = !variable.Success ? Evaluate(expression, caller)
                    : caller.Values.TryGetValue(variable.Groups[1].Value, out var v) ? v : throw new InvalidOperationException($"Must declare the scalar variable \"{expression}\".");
                var output = m.Groups[2].Success && variable.Success ? _parameters.Cast<DbParameter>().FirstOrDefault(p => Same(Bare(p.ParameterName), variable.Groups[1].Value)) : null;
                arguments.Add((declared, value, output));
            }
            return arguments;
        }

        /// <summary>
        /// Runs a procedure up to its batch: parameters declared (given value, else default, else NULL), prologue
        /// evaluated, OUTPUT values written back to the caller's parameters. Returns the batch still to run.
        /// </summary>
        private string Call(SqlRoutine procedure, List<(SqlVariable Declared, object Value, DbParameter Output)> arguments, out Scope scope)
        {
            scope = new Scope();
            foreach (var declared in procedure.Parameters)
            {
                var given = arguments.FindIndex(a => a.Declared == declared);
                scope.Declare(declared, given >= 0 ? arguments[given].Value : declared.Default == null ? null : Evaluate(declared.Default, scope));
            }
            var batch = RunPrologue(procedure.Body, scope);
            foreach (var (declared, _, output) in arguments.Where(a => a.Output != null))
            {
                var value = scope.Values[declared.Name];
                output.Value = (value is string text && output.Size > 0 && text.Length > output.Size ? text[..output.Size] : value) ?? DBNull.Value;
            }
            return string.IsNullOrWhiteSpace(TSqlRewriter.Mask(batch)) ? ";" : batch;
        }

        /// <summary>
        /// Evaluates the statements at the top of sql into the scope, in order: `.param set @p value` lines,
        /// `DECLARE @x type [= expr], ...;`, `SET @x = expr;`, `SELECT @x = expr, ... [FROM ...];`, and skips
        /// `SET option ON|OFF`. Returns the rest.
        /// </summary>
        private string RunPrologue(string sql, Scope scope)
        {
            var masked = TSqlRewriter.Mask(sql);
            for (var position = 0; ; )
            {
                Match m;
                if ((m = ParamSet.Match(masked, position)).Success)
                    scope.Set(m.Groups[1].Value, Evaluate(m.Groups[2].Of(sql), scope));
                else if ((m = SetOption.Match(masked, position)).Success) { }
                else if ((m = Assignment.Match(masked, position)).Success)
                {
                    var end = TSqlRewriter.FindTopLevel(masked, ";", position, masked.Length)?.Index ?? masked.Length;
                    RunStatement(sql[position..end], scope);
                    position = Math.Min(end + 1, sql.Length);
                    continue;
                }
                else return sql[position..];
                position = m.Index + m.Length;
            }
        }

        private void RunStatement(string statement, Scope scope)
        {
            var masked = TSqlRewriter.Mask(statement);
            Match m;
            if ((m = Regex.Match(masked, @"^\s*DECLARE\s+(.*)$", Options)).Success)
                foreach (var declaration in TSqlRewriter.SplitTopLevel(m.Groups[1].Of(statement), ',').Select(SqlVariable.Parse))
                    scope.Declare(declaration, declaration.Default == null ? null : Evaluate(declaration.Default, scope));
            else if ((m = Regex.Match(masked, @"^\s*SET\s+@(\w+)\s*=\s*(.*)$", Options)).Success)
                scope.Set(m.Groups[1].Value, Evaluate(m.Groups[2].Of(statement), scope));
            else if ((m = Regex.Match(masked, @"^\s*SELECT\s+(.*)$", Options)).Success)
            {
                var from = TSqlRewriter.FindTopLevel(masked, @"\bFROM\b", m.Groups[1].Index, masked.Length);
                var items = TSqlRewriter.SplitTopLevel(statement[m.Groups[1].Index..(from?.Index ?? statement.Length)], ',')
                    .Select(item => Regex.Match(item, @"^\s*@(\w+)\s*=\s*(.*)$", Options)).ToList();
                if (items.Any(i => !i.Success)) throw new InvalidOperationException("A SELECT that assigns variables can't also return rows: " + statement);
                var query = "SELECT " + string.Join(", ", items.Select(i => i.Groups[2].Value)) + " " + (from == null ? "" : statement[from.Index..]);
                using var command = Sqlite(TSqlRewriter.Rewrite(query, _standIn.Functions), scope);
                using var reader = command.ExecuteReader();
                if (reader.Read())
                    for (var i = 0; i < items.Count; i++) scope.Set(items[i].Groups[1].Value, reader.GetValue(i));
            }
            else throw new InvalidOperationException("The stand-in can't run: " + statement);
        }

        private object Evaluate(string expression, Scope scope)
        {
            using var command = Sqlite("SELECT " + TSqlRewriter.Rewrite(expression, _standIn.Functions), scope);
            return command.ExecuteScalar();
        }

        /// <summary>A SqliteCommand in the command's transaction, with each @name of sql that the scope holds bound.</summary>
        private SqliteCommand Sqlite(string sql, Scope scope)
        {
            var command = _standIn.Sqlite.CreateCommand();
            command.CommandText = sql;
            command.CommandTimeout = CommandTimeout;
            command.Transaction = (Transaction as SqlServerStandInTransaction)?.Inner is { Connection: not null } transaction ? transaction : null;
            var bound = new HashSet<string>(StringComparer.Ordinal);
            foreach (Match m in Regex.Matches(TSqlRewriter.Mask(sql), @"(?<![\w@#$])@(\w+)"))
                if (scope.Values.TryGetValue(m.Groups[1].Value, out var value) && bound.Add(m.Value)) command.Parameters.AddWithValue(m.Value, ToSqlite(value));
            return command;
        }

        // Values as EF Core's SQLite provider stores them: Guid as uppercase text, DateTime as 'yyyy-MM-dd HH:mm:ss.FFFFFFF',
        // bool as 0/1, enums as integers, null as NULL.
        private static object ToSqlite(object value) => value switch
        {
            null or DBNull => DBNull.Value,
            Guid guid => guid.ToString().ToUpperInvariant(),
            DateTime date => date.ToString(SqlServerStandIn.DateFormat, CultureInfo.InvariantCulture),
            DateTimeOffset date => date.ToString(SqlServerStandIn.DateFormat + "zzz", CultureInfo.InvariantCulture),
            bool flag => flag ? 1L : 0L,
            Enum e => Convert.ToInt64(e, CultureInfo.InvariantCulture),
            char c => c.ToString(),
            _ => value,
        };

        private static string Bare(string name) => SqlServerStandInParameterCollection.BareName(name);
        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        /// <summary>The variables of a batch or procedure: values by name (case ignored), converted to their declared type.</summary>
        private sealed class Scope
        {
            private readonly Dictionary<string, SqlVariable> _declared = new(StringComparer.OrdinalIgnoreCase);
            public Dictionary<string, object> Values { get; } = new(StringComparer.OrdinalIgnoreCase);

            public void Declare(SqlVariable variable, object value)
            {
                _declared[variable.Name] = variable;
                Set(variable.Name, value);
            }

            public void Set(string name, object value) =>
                Values[name] = value is DBNull ? null : _declared.TryGetValue(name, out var variable) ? variable.Convert(value) : value;
        }
    }
}
