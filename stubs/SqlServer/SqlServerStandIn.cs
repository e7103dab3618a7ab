// Stand-in for Microsoft SQL Server, which can't run here: a DbConnection over a private in-memory SQLite
// database (Microsoft.Data.Sqlite does the work). It holds no procedure logic and no answers: dbo.sql's
// objects are loaded with LoadScript and the library's T-SQL is carried to SQLite by the rewrites in TSqlRewriter.
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    public class SqlServerStandIn : DbConnection
    {
        internal const string DateFormat = @"yyyy\-MM\-dd HH\:mm\:ss.FFFFFFF";
        private ConnectionState _state = ConnectionState.Closed;
        private SqlServerStandInTransaction _transaction;

        /// <summary>Opens the in-memory database; it lives as long as this object, whatever Open/Close callers do.</summary>
        public SqlServerStandIn()
        {
            Sqlite = new SqliteConnection("Data Source=:memory:");
            Sqlite.Open();
            RegisterFunctions();
        }

        internal SqliteConnection Sqlite { get; }
        internal Dictionary<string, SqlRoutine> Functions { get; } = new(StringComparer.OrdinalIgnoreCase);
        internal Dictionary<string, SqlRoutine> Procedures { get; } = new(StringComparer.OrdinalIgnoreCase);

        public override string ConnectionString { get => "Data Source=:memory:"; set { } }
        public override string Database => "main";
        public override string DataSource => string.Empty;
        public override string ServerVersion => Sqlite.ServerVersion;
        public override ConnectionState State => _state;

        /// <summary>
        /// Takes dbo.sql's text, batches split on lines that are just GO: functions and procedures are kept,
        /// CREATE VIEW (and any other batch) runs on SQLite after the rewrites.
        /// </summary>
        public void LoadScript(string script)
        {
            foreach (var batch in Regex.Split(script, @"^[ \t]*GO[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                if (string.IsNullOrWhiteSpace(TSqlRewriter.Mask(batch))) continue;
                var routine = SqlRoutine.Parse(batch);
                if (routine != null) (routine.IsProcedure ? Procedures : Functions)[routine.Name] = routine;
                else RunBatch(batch);
            }
        }

        // A CREATE [OR ALTER] VIEW replaces the view of that name; other batches run as written.
        private void RunBatch(string batch)
        {
            batch = TSqlRewriter.DropSchema(batch);
            var view = Regex.Match(TSqlRewriter.Mask(batch), @"^\s*CREATE\s+(?:OR\s+ALTER\s+)?VIEW\s+(\S+?)(?=[\s(])", RegexOptions.IgnoreCase);
            if (view.Success) batch = $"DROP VIEW IF EXISTS {view.Groups[1].Value}; CREATE VIEW {batch[view.Groups[1].Index..]}";
            var wasOpen = _state == ConnectionState.Open;
            if (!wasOpen) Open();
            try
            {
                using var command = CreateCommand();
                command.CommandText = batch;
                command.ExecuteNonQuery();
            }
            finally
            {
                if (!wasOpen) Close();
            }
        }

        public override void Open() => SetState(ConnectionState.Open);

        /// <summary>Like SqlConnection.Close: a pending transaction is rolled back; the data stays.</summary>
        public override void Close()
        {
            if (_transaction?.Inner.Connection != null) _transaction.Rollback();
            SetState(ConnectionState.Closed);
        }

        public override void ChangeDatabase(string databaseName) { }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            if (_state != ConnectionState.Open) throw new InvalidOperationException("BeginTransaction requires an open connection.");
            return _transaction = new SqlServerStandInTransaction(this, Sqlite.BeginTransaction(isolationLevel));
        }

        protected override DbCommand CreateDbCommand() => new SqlServerStandInCommand(this);

        protected override void Dispose(bool disposing)
        {
            if (disposing) Sqlite.Dispose();
            base.Dispose(disposing);
        }

        private void SetState(ConnectionState state)
        {
            var old = _state;
            _state = state;
            if (old != state) OnStateChange(new StateChangeEventArgs(old, state));
        }

        private void RegisterFunctions()
        {
            // T-SQL functions SQLite lacks (ISNULL is rewritten to IFNULL; SQLite has CONCAT).
            Sqlite.CreateFunction("getdate", () => DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture));
            Sqlite.CreateFunction("newid", () => Guid.NewGuid().ToString().ToUpperInvariant());
            Sqlite.CreateFunction("year", (string date) => date == null ? (int?)null : ParseDate(date).Year);
            Sqlite.CreateFunction("month", (string date) => date == null ? (int?)null : ParseDate(date).Month);
            Sqlite.CreateFunction("day", (string date) => date == null ? (int?)null : ParseDate(date).Day);
            Sqlite.CreateFunction("datefromparts", (int? year, int? month, int? day) =>
                year == null || month == null || day == null ? null : new DateTime(year.Value, month.Value, day.Value).ToString(DateFormat, CultureInfo.InvariantCulture));
            // DATEADD(day, n, date) and CONVERT(date, value), the keyword passed as text (TSqlRewriter.DatePart).
            Sqlite.CreateFunction("dateadd", (string part, long? number, string date) => date == null || number == null ? null
                : Text(DateAdd(part, number.Value, ParseDate(date))));
            Sqlite.CreateFunction("convert", (string type, object value) => value is string text && type.Equals("date", StringComparison.OrdinalIgnoreCase)
                ? Text(ParseDate(text).Date) : value);
            // What EF Core's SQLite provider registers itself only when its connection is a SqliteConnection.
            Sqlite.CreateFunction("ef_mod", (object dividend, object divisor) => dividend is null or DBNull || divisor is null or DBNull ? null
                : dividend is string text ? ParseDecimal(text) % Convert.ToDecimal(divisor, CultureInfo.InvariantCulture)
                : (object)(Convert.ToDouble(dividend, CultureInfo.InvariantCulture) % Convert.ToDouble(divisor, CultureInfo.InvariantCulture)), true);
            Sqlite.CreateFunction("ef_add", (decimal? left, decimal? right) => left + right, true);
            Sqlite.CreateFunction("ef_divide", (decimal? dividend, decimal? divisor) => dividend / divisor, true);
            Sqlite.CreateFunction("ef_multiply", (decimal? left, decimal? right) => left * right, true);
            Sqlite.CreateFunction("ef_negate", (decimal? value) => -value, true);
            Sqlite.CreateFunction("ef_compare", (decimal? left, decimal? right) => left.HasValue && right.HasValue ? decimal.Compare(left.Value, right.Value) : (int?)null, true);
            Sqlite.CreateAggregate("ef_sum", (decimal?)null, (decimal? sum, decimal? value) => value == null ? sum : (sum ?? 0) + value, sum => sum, true);
            Sqlite.CreateAggregate("ef_max", (decimal?)null, (decimal? max, decimal? value) => value == null || max >= value ? max : value, max => max, true);
            Sqlite.CreateAggregate("ef_min", (decimal?)null, (decimal? min, decimal? value) => value == null || min <= value ? min : value, min => min, true);
            Sqlite.CreateAggregate("ef_avg", (Sum: 0m, Count: 0L), ((decimal Sum, long Count) acc, decimal? value) => value == null ? acc : (acc.Sum + value.Value, acc.Count + 1),
                acc => acc.Count == 0 ? (decimal?)null : acc.Sum / acc.Count, true);
            Sqlite.CreateCollation("EF_DECIMAL", (x, y) => decimal.Compare(ParseDecimal(x), ParseDecimal(y)));
        }

        private static DateTime ParseDate(string text) => DateTime.Parse(text, CultureInfo.InvariantCulture);
        private static string Text(DateTime date) => date.ToString(DateFormat, CultureInfo.InvariantCulture);

        private static DateTime DateAdd(string part, long n, DateTime date) =>
            part.Equals("day", StringComparison.OrdinalIgnoreCase) ? date.AddDays(n) : throw new NotSupportedException($"DATEADD({part}, ...) is not run by the stand-in.");

        private static decimal ParseDecimal(string text) => decimal.Parse(text, NumberStyles.Number, CultureInfo.InvariantCulture);
    }
}
