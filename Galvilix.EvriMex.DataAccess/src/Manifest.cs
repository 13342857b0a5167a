using System;
using System.Data;

namespace Galvilix.EvriMex.DataAccess
{
	/// <summary>
	/// The XML manifest ManifestHelper keeps, as a typed data set: Properties/Property name and
	/// value pairs, the Dirs/Dir tree (parentId points at the parent Dir), Files/File entries
	/// (parentId points at their Dir) each holding its FileInst versions, and the Instances/Inst
	/// contents they share by instId. Fields are attributes, in the namespace
	/// http://tempuri.org/Manifest.xsd.
	/// </summary>
	[Serializable]
	public class Manifest : DataSet
	{
		private PropertiesDataTable mProperties;
		private PropertyDataTable mProperty;
		private DirsDataTable mDirs;
		private DirDataTable mDir;
		private FilesDataTable mFiles;
		private FileDataTable mFile;
		private InstancesDataTable mInstances;
		private InstDataTable mInst;
		private FileInstDataTable mFileInst;

		public Manifest()
		{
			DataSetName = "Manifest";
			Namespace = "http://tempuri.org/Manifest.xsd";
			Tables.Add(mProperties = new PropertiesDataTable());
			Tables.Add(mProperty = new PropertyDataTable());
			Tables.Add(mDirs = new DirsDataTable());
			Tables.Add(mDir = new DirDataTable());
			Tables.Add(mFiles = new FilesDataTable());
			Tables.Add(mFile = new FileDataTable());
			Tables.Add(mInstances = new InstancesDataTable());
			Tables.Add(mInst = new InstDataTable());
			Tables.Add(mFileInst = new FileInstDataTable());
			Relate("Properties_Property", mProperties, "Properties_Id", mProperty, "Properties_Id", true);
			Relate("Dirs_Dir", mDirs, "Dirs_Id", mDir, "Dirs_Id", true);
			Relate("Files_File", mFiles, "Files_Id", mFile, "Files_Id", true);
			Relate("Instances_Inst", mInstances, "Instances_Id", mInst, "Instances_Id", true);
			Relate("File_FileInst", mFile, "id", mFileInst, "fileId", true);
			Relate("Dir_Dir", mDir, "id", mDir, "parentId", false);
			Relate("Dir_File", mDir, "id", mFile, "parentId", false);
			Relate("InstFileInst", mInst, "id", mFileInst, "instId", false);
		}

		/// <summary>
		/// Deleting a parent row deletes its children.
		/// </summary>
		private void Relate(string name, DataTable parent, string parentColumn, DataTable child, string childColumn, bool nested)
		{
			DataRelation relation = new DataRelation(name, parent.Columns[parentColumn], child.Columns[childColumn]);
			relation.Nested = nested;
			Relations.Add(relation);
		}

		public PropertiesDataTable Properties { get { return mProperties;} }
		public PropertyDataTable Property { get { return mProperty;} }
		public DirsDataTable Dirs { get { return mDirs;} }
		public DirDataTable Dir { get { return mDir;} }
		public FilesDataTable Files { get { return mFiles;} }
		public FileDataTable File { get { return mFile;} }
		public InstancesDataTable Instances { get { return mInstances;} }
		public InstDataTable Inst { get { return mInst;} }
		public FileInstDataTable FileInst { get { return mFileInst;} }

		#region Tables
		/// <summary>
		/// Adds the id column rows are found by: numbered from 1, so the root Dir the template
		/// reads as id 0 keeps its number.
		/// </summary>
		private static void AddIdColumn(DataTable table)
		{
			DataColumn id = table.Columns.Add("id", typeof(long));
			id.ColumnMapping = MappingType.Attribute;
			id.AutoIncrement = true;
			id.AutoIncrementSeed = 1;
			table.PrimaryKey = new DataColumn[] { id };
		}

		[Serializable]
		public class PropertiesDataTable : TypedDataTable<PropertiesRow>
		{
			internal PropertiesDataTable() : base("Properties")
			{
				AddColumn("name", typeof(string), MappingType.Attribute);
				AddKeyColumn("Properties_Id");
				PrimaryKey = new DataColumn[] { Columns["name"] };
			}

			public PropertiesRow FindByname(string name)
			{
				return (PropertiesRow)Rows.Find(name);
			}
		}

		[Serializable]
		public class PropertyDataTable : TypedDataTable<PropertyRow>
		{
			internal PropertyDataTable() : base("Property")
			{
				AddColumn("name", typeof(string), MappingType.Attribute);
				AddColumn("value", typeof(string), MappingType.Attribute);
				AddColumn("Properties_Id", typeof(int), MappingType.Hidden);
			}

			public PropertyRow AddPropertyRow(string name, string value, PropertiesRow parentPropertiesRow)
			{
				return AddRow(name, value, parentPropertiesRow["Properties_Id"]);
			}
		}

		[Serializable]
		public class DirsDataTable : TypedDataTable<DirsRow>
		{
			internal DirsDataTable() : base("Dirs")
			{
				AddKeyColumn("Dirs_Id");
			}
		}

		[Serializable]
		public class DirDataTable : TypedDataTable<DirRow>
		{
			internal DirDataTable() : base("Dir")
			{
				AddIdColumn(this);
				AddColumn("name", typeof(string), MappingType.Attribute);
				AddColumn("deleted", typeof(bool), MappingType.Attribute);
				AddColumn("parentId", typeof(long), MappingType.Attribute);
				AddColumn("Dirs_Id", typeof(int), MappingType.Hidden);
			}

			public DirRow FindByid(long id)
			{
				return (DirRow)Rows.Find(id);
			}

			/// <summary>
			/// A null parent makes a top directory.
			/// </summary>
			public DirRow AddDirRow(DirRow parentDirRow, string name, bool deleted, DirsRow parentDirsRow)
			{
				return AddRow(null, name, deleted, parentDirRow == null ? null : parentDirRow["id"], parentDirsRow["Dirs_Id"]);
			}
		}

		[Serializable]
		public class FilesDataTable : TypedDataTable<FilesRow>
		{
			internal FilesDataTable() : base("Files")
			{
				AddKeyColumn("Files_Id");
			}
		}

		[Serializable]
		public class FileDataTable : TypedDataTable<FileRow>
		{
			internal FileDataTable() : base("File")
			{
				AddIdColumn(this);
				AddColumn("name", typeof(string), MappingType.Attribute);
				AddColumn("deleted", typeof(bool), MappingType.Attribute);
				AddColumn("itemType", typeof(string), MappingType.Attribute);
				AddColumn("parentId", typeof(long), MappingType.Attribute);
				AddColumn("Files_Id", typeof(int), MappingType.Hidden);
			}

			public FileRow AddFileRow(DirRow parentDirRow, string name, bool deleted, string itemType, FilesRow parentFilesRow)
			{
				return AddRow(null, name, deleted, itemType, parentDirRow["id"], parentFilesRow["Files_Id"]);
			}
		}

		[Serializable]
		public class InstancesDataTable : TypedDataTable<InstancesRow>
		{
			internal InstancesDataTable() : base("Instances")
			{
				AddKeyColumn("Instances_Id");
			}
		}

		[Serializable]
		public class InstDataTable : TypedDataTable<InstRow>
		{
			internal InstDataTable() : base("Inst")
			{
				AddIdColumn(this);
				AddColumn("checksum", typeof(string), MappingType.Attribute);
				AddColumn("len", typeof(long), MappingType.Attribute);
				AddColumn("complen", typeof(long), MappingType.Attribute);
				AddColumn("purgeable", typeof(bool), MappingType.Attribute);
				AddColumn("Instances_Id", typeof(int), MappingType.Hidden);
			}

			public InstRow FindByid(long id)
			{
				return (InstRow)Rows.Find(id);
			}

			public InstRow AddInstRow(string checksum, long len, long complen, bool purgeable, InstancesRow parentInstancesRow)
			{
				return AddRow(null, checksum, len, complen, purgeable, parentInstancesRow["Instances_Id"]);
			}
		}

		[Serializable]
		public class FileInstDataTable : TypedDataTable<FileInstRow>
		{
			internal FileInstDataTable() : base("FileInst")
			{
				AddColumn("instId", typeof(long), MappingType.Attribute);
				AddColumn("fAttrs", typeof(int), MappingType.Attribute);
				AddColumn("cTime", typeof(long), MappingType.Attribute);
				AddColumn("mTime", typeof(long), MappingType.Attribute);
				AddColumn("fileId", typeof(long), MappingType.Hidden);
			}

			public FileInstRow AddFileInstRow(InstRow parentInstRow, int fAttrs, long cTime, long mTime, FileRow parentFileRow)
			{
				return AddRow(parentInstRow["id"], fAttrs, cTime, mTime, parentFileRow["id"]);
			}
		}
		#endregion

		#region Rows
		public class PropertiesRow : DataRow
		{
			internal PropertiesRow(DataRowBuilder rb) : base(rb) {}

			public string name { get { return (string)this["name"];} set { this["name"] = value;} }

			public PropertyRow[] GetPropertyRows() { return PropertiesDataTable.Children<PropertyRow>(this, "Properties_Property"); }
		}

		public class PropertyRow : DataRow
		{
			internal PropertyRow(DataRowBuilder rb) : base(rb) {}

			public string name { get { return (string)this["name"];} set { this["name"] = value;} }
			public string value { get { return (string)this["value"];} set { this["value"] = value;} }
		}

		public class DirsRow : DataRow
		{
			internal DirsRow(DataRowBuilder rb) : base(rb) {}
		}

		public class DirRow : DataRow
		{
			internal DirRow(DataRowBuilder rb) : base(rb) {}

			public long id { get { return (long)this["id"];} }
			public string name { get { return (string)this["name"];} set { this["name"] = value;} }
			public bool deleted { get { return (bool)this["deleted"];} set { this["deleted"] = value;} }
			public DirRow DirRowParent { get { return (DirRow)GetParentRow("Dir_Dir");} }

			public DirRow[] GetDirRows() { return DirDataTable.Children<DirRow>(this, "Dir_Dir"); }
			public FileRow[] GetFileRows() { return DirDataTable.Children<FileRow>(this, "Dir_File"); }
		}

		public class FilesRow : DataRow
		{
			internal FilesRow(DataRowBuilder rb) : base(rb) {}
		}

		public class FileRow : DataRow
		{
			internal FileRow(DataRowBuilder rb) : base(rb) {}

			public string name { get { return (string)this["name"];} set { this["name"] = value;} }
			public bool deleted { get { return (bool)this["deleted"];} set { this["deleted"] = value;} }
			/// <summary>
			/// Null for entries written before items had a type.
			/// </summary>
			public string itemType { get { return this["itemType"] as string;} set { this["itemType"] = value;} }
			public DirRow DirRow { get { return (DirRow)GetParentRow("Dir_File");} }

			public FileInstRow[] GetFileInstRows() { return FileDataTable.Children<FileInstRow>(this, "File_FileInst"); }
		}

		public class InstancesRow : DataRow
		{
			internal InstancesRow(DataRowBuilder rb) : base(rb) {}
		}

		public class InstRow : DataRow
		{
			internal InstRow(DataRowBuilder rb) : base(rb) {}

			public long id { get { return (long)this["id"];} }
			public string checksum { get { return (string)this["checksum"];} set { this["checksum"] = value;} }
			public long len { get { return (long)this["len"];} set { this["len"] = value;} }
			public long complen { get { return (long)this["complen"];} set { this["complen"] = value;} }
			public bool purgeable { get { return (bool)this["purgeable"];} set { this["purgeable"] = value;} }
		}

		public class FileInstRow : DataRow
		{
			internal FileInstRow(DataRowBuilder rb) : base(rb) {}

			public long instId { get { return (long)this["instId"];} set { this["instId"] = value;} }
			public int fAttrs { get { return (int)this["fAttrs"];} set { this["fAttrs"] = value;} }
			public long cTime { get { return (long)this["cTime"];} set { this["cTime"] = value;} }
			public long mTime { get { return (long)this["mTime"];} set { this["mTime"] = value;} }
			public InstRow InstRow { get { return (InstRow)GetParentRow("InstFileInst");} }
		}
		#endregion
	}
}
