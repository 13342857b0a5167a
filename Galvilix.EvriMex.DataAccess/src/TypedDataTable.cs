using System;
using System.Collections;
using System.Data;
using System.Reflection;

namespace Galvilix.EvriMex.DataAccess
{
	/// <summary>
	/// The common part of the tables of the typed data sets Manifest and ProcessingRules: rows
	/// by index, enumeration of the rows (deleted ones included, as Rows gives them) and typed
	/// rows for ReadXml and NewRow.
	/// </summary>
	[Serializable]
	public abstract class TypedDataTable<TRow> : DataTable, IEnumerable where TRow : DataRow
	{
		protected TypedDataTable(string tableName) : base(tableName)
		{
		}

		public int Count
		{
			get { return Rows.Count;}
		}

		public TRow this[int index]
		{
			get { return (TRow)Rows[index];}
		}

		public IEnumerator GetEnumerator()
		{
			return Rows.GetEnumerator();
		}

		protected override Type GetRowType()
		{
			return typeof(TRow);
		}

		protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
		{
			return (DataRow)Activator.CreateInstance(typeof(TRow),
				BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new object[] { builder }, null);
		}

		/// <summary>
		/// Adds a column that is read and written as XML in the given way.
		/// </summary>
		protected DataColumn AddColumn(string name, Type type, MappingType mapping)
		{
			DataColumn column = new DataColumn(name, type, null, mapping);
			Columns.Add(column);
			return column;
		}

		/// <summary>
		/// Adds the hidden key column a nested relation joins on.
		/// </summary>
		protected DataColumn AddKeyColumn(string name)
		{
			DataColumn column = AddColumn(name, typeof(int), MappingType.Hidden);
			column.AutoIncrement = true;
			column.AllowDBNull = false;
			column.Unique = true;
			return column;
		}

		/// <summary>
		/// Adds a row with the given values in column order and returns it.
		/// </summary>
		protected TRow AddRow(params object[] values)
		{
			TRow row = (TRow)NewRow();
			for (int i = 0; i < values.Length; i++)
			{
				if (values[i] != null)
					row[i] = values[i];
			}
			Rows.Add(row);
			return row;
		}

		/// <summary>
		/// The children of row through the named relation, as typed rows.
		/// </summary>
		internal static TChild[] Children<TChild>(DataRow row, string relation) where TChild : DataRow
		{
			DataRow[] rows = row.GetChildRows(relation);
			TChild[] children = new TChild[rows.Length];
			Array.Copy(rows, children, rows.Length);
			return children;
		}
	}
}
