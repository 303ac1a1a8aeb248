// Stand-in for the RIS application server's web reference: the base classes that the typed
// DataSets below are built on. The real ones are generated from the server's schemas.
using System;
using System.Collections;
using System.Data;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Velneto.RISr2.Datastore.WebReference
{
    public abstract class TypedDataSet : DataSet
    {
        protected TypedDataSet(string name) : base(name)
        {
        }

        protected T Add<T>(T table) where T : DataTable
        {
            Tables.Add(table);
            return table;
        }

        /// <summary>
        /// Links child rows to their parent through the column both tables share.
        /// </summary>
        protected void Relate(DataTable parent, DataTable child, string column)
        {
            Relations.Add(parent.TableName + "_" + child.TableName, parent.Columns[column], child.Columns[column], false);
        }
    }

    /// <summary>
    /// Typed table. Columns are listed by name, separated by spaces; a suffix gives the type:
    /// none decimal, $ string, # byte[], @ DateTime. A name starting with ~ is a negative
    /// auto-increment key.
    /// </summary>
    public abstract class TypedTable<TRow> : DataTable, IEnumerable where TRow : DataRow
    {
        protected TypedTable(string name, string columns, params string[] key) : base(name)
        {
            foreach (string spec in columns.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string columnName = spec.TrimStart('~').TrimEnd('$', '#', '@');
                Type type = spec.EndsWith("$") ? typeof(string) : spec.EndsWith("#") ? typeof(byte[]) : spec.EndsWith("@") ? typeof(DateTime) : typeof(decimal);
                DataColumn column = Columns.Add(columnName, type);
                if (spec.StartsWith("~"))
                {
                    column.AutoIncrement = true;
                    column.AutoIncrementSeed = -1;
                    column.AutoIncrementStep = -1;
                }
            }
            if (key.Length > 0)
            {
                PrimaryKey = Array.ConvertAll(key, k => Columns[k]);
            }
        }

        public int Count
        {
            get { return Rows.Count; }
        }

        public TRow this[int index]
        {
            get { return (TRow)Rows[index]; }
        }

        public IEnumerator GetEnumerator()
        {
            return Rows.GetEnumerator();
        }

        protected TRow Find(params object[] key)
        {
            return (TRow)Rows.Find(key);
        }

        protected override Type GetRowType()
        {
            return typeof(TRow);
        }

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return (DataRow)Activator.CreateInstance(typeof(TRow), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { builder }, null);
        }
    }

    public abstract class TypedRow : DataRow
    {
        protected TypedRow(DataRowBuilder builder) : base(builder)
        {
        }

        protected T Get<T>([CallerMemberName] string column = null)
        {
            return (T)this[column];
        }

        protected void Set(object value, [CallerMemberName] string column = null)
        {
            this[column] = value;
        }
    }
}
