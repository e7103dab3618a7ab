// Stand-in for Microsoft SQL Server (see SqlServerStandIn): the reader of its commands. SqlDataReader reports one type
// per column, whatever the current row holds; SQLite types each value, so a computed column may be NULL or an integer
// in one row and text or a real in the next. This reader reads each result set ahead: a column's type is that of its
// values (integers and reals together: double; mixed with text: string; all NULL: SQLite's for the column) and
// GetValue gives every value as that type. The typed getters read the values as Microsoft.Data.Sqlite does.
using System.Collections;
using System.Data.Common;
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    public class SqlServerStandInDataReader : DbDataReader
    {
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
        private readonly SqliteDataReader _inner;
        private readonly SqlServerStandIn _closeConnection;
        private readonly List<object[]> _rows = new();
        private string[] _names;
        private Type[] _types;
        private int _row;

        // closeConnection: the stand-in that Close (which Dispose calls) closes too, for CommandBehavior.CloseConnection; or null.
        internal SqlServerStandInDataReader(SqliteDataReader inner, SqlServerStandIn closeConnection)
        {
            _inner = inner;
            _closeConnection = closeConnection;
            // Reads the whole first result set into memory at once, whereas SqlDataReader streams
            // rows from the server as Read is called.
            ReadResultSet();
        }

        public override int FieldCount => _names.Length;
        public override bool HasRows => _rows.Count > 0;
        public override bool IsClosed => _inner.IsClosed;
        public override int RecordsAffected => _inner.RecordsAffected;
        public override int Depth => 0;
        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));

        public override bool Read() => (_row = Math.Min(_row + 1, _rows.Count)) < _rows.Count;

        public override bool NextResult()
        {
            var next = _inner.NextResult();
            if (next) ReadResultSet();
            else (_names, _types, _row) = ([], [], _rows.Count);
            return next;
        }

        public override string GetName(int ordinal) => _names[ordinal];
        public override Type GetFieldType(int ordinal) => _types[ordinal];

        /// <summary>
        /// Gives SQLite type names, unlike SqlDataReader, which names the SQL Server type, such as
        /// int or nvarchar.
        /// </summary>
        public override string GetDataTypeName(int ordinal) =>
            _types[ordinal] == typeof(long) ? "INTEGER" : _types[ordinal] == typeof(double) ? "REAL" : _types[ordinal] == typeof(string) ? "TEXT" : "BLOB";

        public override int GetOrdinal(string name)
        {
            var ordinal = Array.IndexOf(_names, name);
            if (ordinal < 0) ordinal = Array.FindIndex(_names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            return ordinal >= 0 ? ordinal : throw new IndexOutOfRangeException(name);
        }

        public override bool IsDBNull(int ordinal) => Raw(ordinal) is DBNull;

        /// <summary>The value as its column's type.</summary>
        public override object GetValue(int ordinal)
        {
            var value = Raw(ordinal);
            var type = _types[ordinal];
            return value is DBNull || value.GetType() == type ? value
                : type == typeof(double) ? Convert.ToDouble(value, Invariant)
                : type == typeof(string) ? Text(value)
                : value;
        }

        public override int GetValues(object[] values)
        {
            var count = Math.Min(values.Length, FieldCount);
            for (var i = 0; i < count; i++) values[i] = GetValue(i);
            return count;
        }

        public override bool GetBoolean(int ordinal) => GetInt64(ordinal) != 0;
        public override byte GetByte(int ordinal) => checked((byte)GetInt64(ordinal));
        public override short GetInt16(int ordinal) => checked((short)GetInt64(ordinal));
        public override int GetInt32(int ordinal) => checked((int)GetInt64(ordinal));
        public override float GetFloat(int ordinal) => (float)GetDouble(ordinal);
        public override string GetString(int ordinal) => Text(NotNull(ordinal));
        public override DateTime GetDateTime(int ordinal) => DateTime.Parse(GetString(ordinal), Invariant);
        public override decimal GetDecimal(int ordinal) => decimal.Parse(GetString(ordinal), NumberStyles.Number | NumberStyles.AllowExponent, Invariant);
        public override Guid GetGuid(int ordinal) => NotNull(ordinal) is byte[] { Length: 16 } bytes ? new Guid(bytes) : new Guid(GetString(ordinal));
        public override char GetChar(int ordinal) => NotNull(ordinal) is string { Length: 1 } text ? text[0] : checked((char)GetInt64(ordinal));

        /// <summary>
        /// Converts reals and numeric text, and gives 0 for text that is not a number, while
        /// SqlDataReader's GetInt64 throws InvalidCastException when the column is not bigint.
        /// </summary>
        public override long GetInt64(int ordinal) => NotNull(ordinal) switch
        {
            long number => number,
            double number => (long)number,
            string text => long.TryParse(text, NumberStyles.Integer, Invariant, out var number) ? number
                : double.TryParse(text, NumberStyles.Float, Invariant, out var real) ? (long)real : 0,
            var value => throw new InvalidCastException($"Can't read {value.GetType().Name} as Int64."),
        };

        public override double GetDouble(int ordinal) => NotNull(ordinal) switch
        {
            string text => double.TryParse(text, NumberStyles.Float, Invariant, out var number) ? number : 0,
            byte[] => throw new InvalidCastException("Can't read a BLOB as Double."),
            var value => Convert.ToDouble(value, Invariant),
        };

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            var bytes = NotNull(ordinal) as byte[] ?? Encoding.UTF8.GetBytes(GetString(ordinal));
            if (buffer == null) return bytes.Length;
            var count = (int)Math.Max(0, Math.Min(length, bytes.Length - dataOffset));
            Array.Copy(bytes, dataOffset, buffer, bufferOffset, count);
            return count;
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            var text = GetString(ordinal);
            if (buffer == null) return text.Length;
            var count = (int)Math.Max(0, Math.Min(length, text.Length - dataOffset));
            text.CopyTo((int)dataOffset, buffer, bufferOffset, count);
            return count;
        }

        /// <summary>The value read as T by the typed getter of T (or of the type T makes nullable).</summary>
        public override T GetFieldValue<T>(int ordinal)
        {
            if (IsDBNull(ordinal))
                return typeof(T) == typeof(DBNull) || typeof(T) == typeof(object) ? (T)(object)DBNull.Value
                    : default(T) is null ? default : throw new InvalidCastException($"Column {ordinal} is NULL.");
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)(type == typeof(bool) ? GetBoolean(ordinal) : type == typeof(byte) ? GetByte(ordinal) : type == typeof(short) ? GetInt16(ordinal)
                : type == typeof(int) ? GetInt32(ordinal) : type == typeof(long) ? GetInt64(ordinal) : type == typeof(float) ? GetFloat(ordinal)
                : type == typeof(double) ? GetDouble(ordinal) : type == typeof(decimal) ? GetDecimal(ordinal) : type == typeof(string) ? GetString(ordinal)
                : type == typeof(char) ? GetChar(ordinal) : type == typeof(DateTime) ? GetDateTime(ordinal) : type == typeof(Guid) ? GetGuid(ordinal)
                : GetValue(ordinal));
        }

        public override IEnumerator GetEnumerator() => new DbEnumerator(this);

        public override void Close()
        {
            _inner.Close();
            _closeConnection?.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _inner.Dispose();
            base.Dispose(disposing);
        }

        // Reads the inner reader's current result set to its end and gives each column its one type.
        private void ReadResultSet()
        {
            _rows.Clear();
            _row = -1;
            _names = new string[_inner.FieldCount];
            for (var i = 0; i < _names.Length; i++) _names[i] = _inner.GetName(i);
            while (_inner.Read())
            {
                var values = new object[_names.Length];
                _inner.GetValues(values);
                _rows.Add(values);
            }
            _types = new Type[_names.Length];
            for (var i = 0; i < _types.Length; i++)
            {
                var types = _rows.Select(r => r[i]).Where(v => v is not DBNull).Select(v => v.GetType()).Distinct().ToList();
                _types[i] = types.Count == 0 ? _inner.GetFieldType(i)
                    : types.Count == 1 ? types[0]
                    : types.All(t => t == typeof(long) || t == typeof(double)) ? typeof(double)
                    : typeof(string);
            }
        }

        private object Raw(int ordinal) =>
            _row >= 0 && _row < _rows.Count ? _rows[_row][ordinal] : throw new InvalidOperationException("No data exists for the row/column.");

        /// <summary>
        /// A NULL makes the typed getters throw InvalidOperationException here, where SqlDataReader
        /// throws SqlNullValueException.
        /// </summary>
        private object NotNull(int ordinal) =>
            Raw(ordinal) is not DBNull and var value ? value : throw new InvalidOperationException($"The data is NULL at ordinal {ordinal}. This method can't be called on NULL values.");

        // A value as SQLite gives it as text.
        private static string Text(object value) => value switch
        {
            string text => text,
            byte[] bytes => Encoding.UTF8.GetString(bytes),
            double number => number.ToString("R", Invariant),
            _ => Convert.ToString(value, Invariant),
        };
    }
}
