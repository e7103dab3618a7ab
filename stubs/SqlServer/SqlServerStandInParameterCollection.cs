// Stand-in for Microsoft SQL Server (see SqlServerStandIn): the parameters of a command, any DbParameter,
// found by name with the @ optional and case ignored, as SQL Server does.
using System.Collections;
using System.Data.Common;

namespace SqlServer
{
    /// <summary>
    /// Keeps a command's parameters in a list; unlike SqlClient, which accepts only a SqlParameter
    /// not held by another collection and throws on null, Add here takes any DbParameter, including
    /// null or one already in another collection.
    /// </summary>
    public class SqlServerStandInParameterCollection : DbParameterCollection
    {
        private readonly List<DbParameter> _items = new();

        public override int Count => _items.Count;
        public override object SyncRoot => _items;

        internal static string BareName(string name) => (name ?? string.Empty).TrimStart('@', ':', '$');

        public override int Add(object value)
        {
            _items.Add((DbParameter)value);
            return _items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (var value in values) Add(value);
        }

        public override void Clear() => _items.Clear();
        public override bool Contains(object value) => _items.Contains(value as DbParameter);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => _items.GetEnumerator();
        public override int IndexOf(object value) => _items.IndexOf(value as DbParameter);
        public override int IndexOf(string parameterName) =>
            _items.FindIndex(p => string.Equals(BareName(p.ParameterName), BareName(parameterName), StringComparison.OrdinalIgnoreCase));
        public override void Insert(int index, object value) => _items.Insert(index, (DbParameter)value);
        public override void Remove(object value) => _items.Remove(value as DbParameter);
        public override void RemoveAt(int index) => _items.RemoveAt(index);
        public override void RemoveAt(string parameterName) => _items.RemoveAt(IndexOf(parameterName));
        protected override DbParameter GetParameter(int index) => _items[index];
        protected override DbParameter GetParameter(string parameterName) => _items[IndexOf(parameterName)];
        protected override void SetParameter(int index, DbParameter value) => _items[index] = value;
        protected override void SetParameter(string parameterName, DbParameter value) => _items[IndexOf(parameterName)] = value;
    }
}
