// Stand-in for the Access database engine OLE DB provider (Microsoft.ACE.OLEDB.12.0 / Microsoft.Jet.OLEDB.4.0),
// written for this project: Access databases are stored as SQLite files (Mono.Data.Sqlite).
// The parameters of a command, in the order they are bound.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace System.Data.OleDb
{
    public sealed class OleDbParameterCollection : DbParameterCollection
    {
        private readonly List<OleDbParameter> _items = new List<OleDbParameter>();

        public override int Count => _items.Count;
        public override object SyncRoot => ((ICollection)_items).SyncRoot;

        /// <summary>
        /// The same parameter can be added twice or to a second collection; the real collection
        /// throws ArgumentException in both cases.
        /// </summary>
        public override int Add(object value)
        {
            _items.Add(Cast(value));
            return _items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            if (values == null)
                throw new ArgumentNullException(nameof(values));
            foreach (object value in values)
                Add(value);
        }

        public override void Clear() => _items.Clear();
        public override bool Contains(object value) => IndexOf(value) >= 0;
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => _items.GetEnumerator();
        public override int IndexOf(object value) => _items.IndexOf(value as OleDbParameter);

        public override int IndexOf(string parameterName) =>
            _items.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase));

        public override void Insert(int index, object value) => _items.Insert(index, Cast(value));
        /// <summary>
        /// A parameter not in the list is ignored here, where the real collection throws
        /// ArgumentException.
        /// </summary>
        public override void Remove(object value) => _items.Remove(Cast(value));
        public override void RemoveAt(int index) => _items.RemoveAt(index);
        public override void RemoveAt(string parameterName) => _items.RemoveAt(Find(parameterName));

        protected override DbParameter GetParameter(int index) => _items[index];
        protected override DbParameter GetParameter(string parameterName) => _items[Find(parameterName)];
        protected override void SetParameter(int index, DbParameter value) => _items[index] = Cast(value);
        protected override void SetParameter(string parameterName, DbParameter value) => _items[Find(parameterName)] = Cast(value);

        private int Find(string parameterName)
        {
            int index = IndexOf(parameterName);
            if (index < 0)
                throw new IndexOutOfRangeException("An OleDbParameter with ParameterName '" + parameterName + "' is not contained by this OleDbParameterCollection.");
            return index;
        }

        private static OleDbParameter Cast(object value) =>
            value as OleDbParameter ?? throw new InvalidCastException("The OleDbParameterCollection only accepts non-null OleDbParameter type objects.");
    }
}
