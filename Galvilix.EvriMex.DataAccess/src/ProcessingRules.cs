using System;
using System.Data;

namespace Galvilix.EvriMex.DataAccess
{
	/// <summary>
	/// The processing rules (BackupRules.xml, config\DefaultRules.xml) as a typed data set. Each
	/// ProcessingRule element holds its fields as elements, then its Path elements (the path as
	/// text, a subfolders attribute), its Filters (FileTypes/Type, Tags/Tag, Ratings/Rating) and
	/// its Exception paths, all in the namespace http://tempuri.org/ProcessingRules.xsd.
	/// </summary>
	[Serializable]
	public class ProcessingRules : DataSet
	{
		private ProcessingRuleDataTable mProcessingRule;
		private PathDataTable mPath;
		private FiltersDataTable mFilters;
		private FileTypesDataTable mFileTypes;
		private TypeDataTable mType;
		private TagsDataTable mTags;
		private TagDataTable mTag;
		private RatingsDataTable mRatings;
		private RatingDataTable mRating;
		private ExceptionDataTable mException;

		public ProcessingRules()
		{
			DataSetName = "ProcessingRules";
			Namespace = "http://tempuri.org/ProcessingRules.xsd";
			Tables.Add(mProcessingRule = new ProcessingRuleDataTable());
			Tables.Add(mPath = new PathDataTable());
			Tables.Add(mFilters = new FiltersDataTable());
			Tables.Add(mFileTypes = new FileTypesDataTable());
			Tables.Add(mType = new TypeDataTable());
			Tables.Add(mTags = new TagsDataTable());
			Tables.Add(mTag = new TagDataTable());
			Tables.Add(mRatings = new RatingsDataTable());
			Tables.Add(mRating = new RatingDataTable());
			Tables.Add(mException = new ExceptionDataTable());
			Nest(mProcessingRule, "ProcessingRule_Id", mPath);
			Nest(mProcessingRule, "ProcessingRule_Id", mFilters);
			Nest(mProcessingRule, "ProcessingRule_Id", mException);
			Nest(mFilters, "Filters_Id", mFileTypes);
			Nest(mFileTypes, "FileTypes_Id", mType);
			Nest(mFilters, "Filters_Id", mTags);
			Nest(mTags, "Tags_Id", mTag);
			Nest(mFilters, "Filters_Id", mRatings);
			Nest(mRatings, "Ratings_Id", mRating);
		}

		/// <summary>
		/// Relates child to parent by the parent's key, named "Parent_Child"; deleting a parent
		/// deletes its children.
		/// </summary>
		private void Nest(DataTable parent, string key, DataTable child)
		{
			DataRelation relation = new DataRelation(parent.TableName + "_" + child.TableName, parent.Columns[key], child.Columns[key]);
			relation.Nested = true;
			Relations.Add(relation);
		}

		public ProcessingRuleDataTable ProcessingRule { get { return mProcessingRule;} }
		public PathDataTable Path { get { return mPath;} }
		public FiltersDataTable Filters { get { return mFilters;} }
		public FileTypesDataTable FileTypes { get { return mFileTypes;} }
		public TypeDataTable Type { get { return mType;} }
		public TagsDataTable Tags { get { return mTags;} }
		public TagDataTable Tag { get { return mTag;} }
		public RatingsDataTable Ratings { get { return mRatings;} }
		public RatingDataTable Rating { get { return mRating;} }
		public ExceptionDataTable Exception { get { return mException;} }

		#region Tables
		[Serializable]
		public class ProcessingRuleDataTable : TypedDataTable<ProcessingRuleRow>
		{
			internal ProcessingRuleDataTable() : base("ProcessingRule")
			{
				AddColumn("ID", typeof(string), MappingType.Element);
				AddColumn("Enabled", typeof(bool), MappingType.Element);
				AddColumn("Hidden", typeof(bool), MappingType.Element);
				AddColumn("RuleType", typeof(string), MappingType.Element);
				AddColumn("Description", typeof(string), MappingType.Element);
				AddColumn("Action", typeof(string), MappingType.Element);
				AddColumn("ProviderID", typeof(string), MappingType.Element);
				AddColumn("ApplicationID", typeof(string), MappingType.Element);
				AddKeyColumn("ProcessingRule_Id");
			}

			public ProcessingRuleRow AddProcessingRuleRow(string ID, bool Enabled, bool Hidden, string RuleType, string Description, string Action, string ProviderID, string ApplicationID)
			{
				return AddRow(ID, Enabled, Hidden, RuleType, Description, Action, ProviderID, ApplicationID);
			}

			public void RemoveProcessingRuleRow(ProcessingRuleRow row)
			{
				Rows.Remove(row);
			}
		}

		[Serializable]
		public class PathDataTable : TypedDataTable<PathRow>
		{
			internal PathDataTable() : base("Path")
			{
				AddColumn("subfolders", typeof(bool), MappingType.Attribute);
				AddColumn("Path_text", typeof(string), MappingType.SimpleContent);
				AddColumn("ProcessingRule_Id", typeof(int), MappingType.Hidden);
			}

			public PathRow AddPathRow(bool subfolders, string Path_text, ProcessingRuleRow parentProcessingRuleRow)
			{
				return AddRow(subfolders, Path_text, parentProcessingRuleRow["ProcessingRule_Id"]);
			}
		}

		[Serializable]
		public class FiltersDataTable : TypedDataTable<FiltersRow>
		{
			internal FiltersDataTable() : base("Filters")
			{
				AddColumn("ProcessingRule_Id", typeof(int), MappingType.Hidden);
				AddKeyColumn("Filters_Id");
			}

			public FiltersRow AddFiltersRow(ProcessingRuleRow parentProcessingRuleRow)
			{
				return AddRow(parentProcessingRuleRow["ProcessingRule_Id"]);
			}
		}

		[Serializable]
		public class FileTypesDataTable : TypedDataTable<FileTypesRow>
		{
			internal FileTypesDataTable() : base("FileTypes")
			{
				AddColumn("Filters_Id", typeof(int), MappingType.Hidden);
				AddKeyColumn("FileTypes_Id");
			}

			public FileTypesRow AddFileTypesRow(FiltersRow parentFiltersRow)
			{
				return AddRow(parentFiltersRow["Filters_Id"]);
			}
		}

		[Serializable]
		public class TypeDataTable : TypedDataTable<TypeRow>
		{
			internal TypeDataTable() : base("Type")
			{
				AddColumn("enabled", typeof(bool), MappingType.Attribute);
				AddColumn("hidden", typeof(bool), MappingType.Attribute);
				AddColumn("Type_text", typeof(string), MappingType.SimpleContent);
				AddColumn("FileTypes_Id", typeof(int), MappingType.Hidden);
			}

			public TypeRow AddTypeRow(bool enabled, bool hidden, string Type_text, FileTypesRow parentFileTypesRow)
			{
				return AddRow(enabled, hidden, Type_text, parentFileTypesRow["FileTypes_Id"]);
			}
		}

		[Serializable]
		public class TagsDataTable : TypedDataTable<TagsRow>
		{
			internal TagsDataTable() : base("Tags")
			{
				AddColumn("Filters_Id", typeof(int), MappingType.Hidden);
				AddKeyColumn("Tags_Id");
			}

			public TagsRow AddTagsRow(FiltersRow parentFiltersRow)
			{
				return AddRow(parentFiltersRow["Filters_Id"]);
			}
		}

		[Serializable]
		public class TagDataTable : TypedDataTable<TagRow>
		{
			internal TagDataTable() : base("Tag")
			{
				AddColumn("Tags_Id", typeof(int), MappingType.Hidden);
				AddColumn("Tag_text", typeof(string), MappingType.SimpleContent);
			}

			public TagRow AddTagRow(TagsRow parentTagsRow, string Tag_text)
			{
				return AddRow(parentTagsRow["Tags_Id"], Tag_text);
			}
		}

		[Serializable]
		public class RatingsDataTable : TypedDataTable<RatingsRow>
		{
			internal RatingsDataTable() : base("Ratings")
			{
				AddColumn("Filters_Id", typeof(int), MappingType.Hidden);
				AddKeyColumn("Ratings_Id");
			}

			public RatingsRow AddRatingsRow(FiltersRow parentFiltersRow)
			{
				return AddRow(parentFiltersRow["Filters_Id"]);
			}
		}

		[Serializable]
		public class RatingDataTable : TypedDataTable<RatingRow>
		{
			internal RatingDataTable() : base("Rating")
			{
				AddColumn("Ratings_Id", typeof(int), MappingType.Hidden);
				AddColumn("Rating_Value", typeof(int), MappingType.SimpleContent);
			}

			public RatingRow AddRatingRow(RatingsRow parentRatingsRow, int Rating_Value)
			{
				return AddRow(parentRatingsRow["Ratings_Id"], Rating_Value);
			}
		}

		[Serializable]
		public class ExceptionDataTable : TypedDataTable<ExceptionRow>
		{
			internal ExceptionDataTable() : base("Exception")
			{
				AddColumn("Exception_Column", typeof(string), MappingType.SimpleContent);
				AddColumn("ProcessingRule_Id", typeof(int), MappingType.Hidden);
			}

			public ExceptionRow AddExceptionRow(string Exception_Column, ProcessingRuleRow parentProcessingRuleRow)
			{
				return AddRow(Exception_Column, parentProcessingRuleRow["ProcessingRule_Id"]);
			}
		}
		#endregion

		#region Rows
		/// <summary>
		/// A field read while null throws InvalidCastException; callers test IsXNull first.
		/// </summary>
		public class ProcessingRuleRow : DataRow
		{
			internal ProcessingRuleRow(DataRowBuilder rb) : base(rb) {}

			public string ID { get { return (string)this["ID"];} set { this["ID"] = value;} }
			public bool Enabled { get { return (bool)this["Enabled"];} set { this["Enabled"] = value;} }
			public bool Hidden { get { return (bool)this["Hidden"];} set { this["Hidden"] = value;} }
			public string RuleType { get { return (string)this["RuleType"];} set { this["RuleType"] = value;} }
			public string Description { get { return (string)this["Description"];} set { this["Description"] = value;} }
			public string Action { get { return (string)this["Action"];} set { this["Action"] = value;} }
			public string ProviderID { get { return (string)this["ProviderID"];} set { this["ProviderID"] = value;} }
			public string ApplicationID { get { return (string)this["ApplicationID"];} set { this["ApplicationID"] = (object)value ?? DBNull.Value;} }

			public bool IsHiddenNull() { return IsNull("Hidden"); }
			public bool IsApplicationIDNull() { return IsNull("ApplicationID"); }

			public PathRow[] GetPathRows() { return ProcessingRuleDataTable.Children<PathRow>(this, "ProcessingRule_Path"); }
			public FiltersRow[] GetFiltersRows() { return ProcessingRuleDataTable.Children<FiltersRow>(this, "ProcessingRule_Filters"); }
			public ExceptionRow[] GetExceptionRows() { return ProcessingRuleDataTable.Children<ExceptionRow>(this, "ProcessingRule_Exception"); }
		}

		public class PathRow : DataRow
		{
			internal PathRow(DataRowBuilder rb) : base(rb) {}

			public bool subfolders { get { return (bool)this["subfolders"];} set { this["subfolders"] = value;} }
			public string Path_text { get { return (string)this["Path_text"];} set { this["Path_text"] = value;} }
			public ProcessingRuleRow ProcessingRuleRow { get { return (ProcessingRuleRow)GetParentRow("ProcessingRule_Path");} }

			public bool IssubfoldersNull() { return IsNull("subfolders"); }
			public bool IsPath_textNull() { return IsNull("Path_text"); }
		}

		public class FiltersRow : DataRow
		{
			internal FiltersRow(DataRowBuilder rb) : base(rb) {}

			public FileTypesRow[] GetFileTypesRows() { return FiltersDataTable.Children<FileTypesRow>(this, "Filters_FileTypes"); }
			public TagsRow[] GetTagsRows() { return FiltersDataTable.Children<TagsRow>(this, "Filters_Tags"); }
			public RatingsRow[] GetRatingsRows() { return FiltersDataTable.Children<RatingsRow>(this, "Filters_Ratings"); }
		}

		public class FileTypesRow : DataRow
		{
			internal FileTypesRow(DataRowBuilder rb) : base(rb) {}

			public TypeRow[] GetTypeRows() { return FileTypesDataTable.Children<TypeRow>(this, "FileTypes_Type"); }
		}

		public class TypeRow : DataRow
		{
			internal TypeRow(DataRowBuilder rb) : base(rb) {}

			public string Type_text { get { return (string)this["Type_text"];} set { this["Type_text"] = value;} }
		}

		public class TagsRow : DataRow
		{
			internal TagsRow(DataRowBuilder rb) : base(rb) {}

			public TagRow[] GetTagRows() { return TagsDataTable.Children<TagRow>(this, "Tags_Tag"); }
		}

		public class TagRow : DataRow
		{
			internal TagRow(DataRowBuilder rb) : base(rb) {}

			public string Tag_text { get { return (string)this["Tag_text"];} set { this["Tag_text"] = value;} }
		}

		public class RatingsRow : DataRow
		{
			internal RatingsRow(DataRowBuilder rb) : base(rb) {}

			public RatingRow[] GetRatingRows() { return RatingsDataTable.Children<RatingRow>(this, "Ratings_Rating"); }
		}

		public class RatingRow : DataRow
		{
			internal RatingRow(DataRowBuilder rb) : base(rb) {}

			public int Rating_Value { get { return (int)this["Rating_Value"];} set { this["Rating_Value"] = value;} }
		}

		public class ExceptionRow : DataRow
		{
			internal ExceptionRow(DataRowBuilder rb) : base(rb) {}

			public string Exception_Column { get { return (string)this["Exception_Column"];} set { this["Exception_Column"] = value;} }
		}
		#endregion
	}
}
