using System;
using System.Collections;
using System.Data;
using System.IO;

namespace Galvilix.EvriMex.DataAccess
{
	/// <summary>
	/// Typed DataSet over config\KnownApplications.xml: the applications and file categories a
	/// rule can name by ID, each with its file types ("*.jpg;*.png").
	/// </summary>
	[Serializable]
	public class KnownApplications : DataSet
	{
		private ApplicationDataTable tableApplication;

		public KnownApplications()
		{
			this.DataSetName = "KnownApplications";
			tableApplication = new ApplicationDataTable();
			this.Tables.Add(tableApplication);
		}

		public ApplicationDataTable Application
		{
			get { return tableApplication; }
		}

		public class ApplicationDataTable : DataTable, IEnumerable
		{
			public ApplicationDataTable() : base("Application")
			{
				this.Columns.Add("ID", typeof(string));
				this.Columns.Add("Name", typeof(string));
				this.Columns.Add("Vendor", typeof(string));
				this.Columns.Add("FileTypes", typeof(string));
			}

			public ApplicationRow this[int index]
			{
				get { return (ApplicationRow)this.Rows[index]; }
			}

			public IEnumerator GetEnumerator()
			{
				return this.Rows.GetEnumerator();
			}

			protected override Type GetRowType()
			{
				return typeof(ApplicationRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new ApplicationRow(builder);
			}
		}

		public class ApplicationRow : DataRow
		{
			internal ApplicationRow(DataRowBuilder rb) : base(rb)
			{
			}

			public string ID
			{
				get { return (string)this["ID"]; }
				set { this["ID"] = value; }
			}

			public string Name
			{
				get { return this.IsNull("Name") ? string.Empty : (string)this["Name"]; }
				set { this["Name"] = value; }
			}

			public string Vendor
			{
				get { return this.IsNull("Vendor") ? string.Empty : (string)this["Vendor"]; }
				set { this["Vendor"] = value; }
			}

			public string[] GetFileTypes()
			{
				if (this.IsNull("FileTypes"))
				{
					return new string[0];
				}
				return ((string)this["FileTypes"]).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			}
		}
	}
}
