/*
 * Maintains a typed Manifest DataSet that records a tree of directories and files together with
 * content instances keyed by checksum. Dir rows point to their parent by id, with a root row of id
 * 0 loaded from a template. Paths are split on the directory separator and walked from the root
 * through sorted DefaultView lookups, and the Find helpers can create missing rows, which is how
 * AddDirectory and AddFileInstance build the tree. Inst rows are shared by every file with the
 * same checksum, while FileInst rows link one file to one Inst and hold that file's attributes and
 * times. Creating and removing rows takes a lock on the manifest object, and removals and writes
 * call AcceptChanges.
 */
using System;
using Galvilix.Utility;
using System.Data;
using System.IO;
using System.Collections;
using System.Text;

namespace Galvilix.EvriMex.DataAccess{
	public class ManifestHelper{
		/// <summary>
		/// Matches the version attribute written into the template below.
		/// </summary>
		public static int CurrentVersion = 2;
	
		/// <summary>
		/// The template seeds a "base" Properties row, a root Dir with id 0 and an empty name, and
		/// one container row each for Dirs, Files and Instances. The Create helpers reach those
		/// containers as Rows[0].
		/// </summary>
		private const string kTemplate = "<?xml version=\"1.0\" standalone=\"yes\"?><Manifest version=\"2\" xmlns=\"http://tempuri.org/Manifest.xsd\" xmlns:msdata=\"urn:schemas-microsoft-com:xml-msdata\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://tempuri.org/Manifest.xsd\"><Properties name=\"base\"/><Dirs><Dir id=\"0\" name=\"\"/></Dirs><Files/><Instances/></Manifest>";

		private ManifestHelper(){}

		///////////////////////////////////////////////////////////////////////////////////
		// Manifest Load/Save/Create
		///////////////////////////////////////////////////////////////////////////////////
		public static Manifest CreateManifest(){
			// The sort keys must be set before any lookup, because DataView.Find matches its
			// object array against them in order: parentId then name for Dir and File, and
			// checksum for Inst.
			Manifest manifest = new Manifest();

			// speed up the lookups
			manifest.Dir.DefaultView.Sort = "parentId,name";
			manifest.File.DefaultView.Sort = "parentId,name";
			manifest.Inst.DefaultView.Sort = "checksum";
			manifest.FileInst.DefaultView.Sort = "instId";

			// Constraints are on while the template loads, so a template that breaks keys or
			// relations fails here.
			manifest.EnforceConstraints = true;

			// initilize with a root directory
			using( StringReader stringReader = new StringReader( kTemplate ) )
			{
				manifest.ReadXml( stringReader );
			}

			return manifest;
		}

		public static void ClearManifest( Manifest manifest )
		{
			// Clearing drops the root and container rows too. Reloading the template restores
			// them, and AcceptChanges makes them Unchanged so they are not treated as pending
			// additions.
			manifest.Clear();

			using( StringReader stringReader = new StringReader( kTemplate ) )
			{
				manifest.ReadXml( stringReader );
			}

			manifest.AcceptChanges();
		}

		/// <summary>
		/// Returns null when the file is absent and createIfMissing is false.
		/// </summary>
		public static Manifest ReadManifest(string path, bool createIfMissing){
			Manifest manifest = null;

			if( !File.Exists( path ) ){
				if( createIfMissing ){
					manifest = CreateManifest();
					// A newly created manifest is written at once, so the next read finds the
					// file.
					manifest.WriteXml( path );
				}
			}else{
			    // The same sort keys as CreateManifest are set before reading, so the Find lookups
			    // work on a loaded file as well.
			    manifest = new Manifest();
						
				// speed up the lookups
				manifest.Dir.DefaultView.Sort = "parentId,name";
				manifest.File.DefaultView.Sort = "parentId,name";
				manifest.Inst.DefaultView.Sort = "checksum";
				manifest.FileInst.DefaultView.Sort = "instId";

				manifest.EnforceConstraints = true;

				manifest.ReadXml(path);
			}

			return manifest;
		}

		public static void WriteManifest(Manifest manifest, string path){
			//remove deleted entries
			manifest.AcceptChanges();
			manifest.WriteXml(path);
		}

		///////////////////////////////////////////////////////////////////////////////////
		// Manifest file/directory manipulation
		///////////////////////////////////////////////////////////////////////////////////
		public static Manifest.DirRow AddDirectory(Manifest manifest, string directoryPath){
			// A path made only of separators or empty segments yields null rather than a row.
			Manifest.DirRow dirRow = FindDirRow(manifest, directoryPath, true);

			return dirRow;
		}

		public static Manifest.FileInstRow AddFileInstance(Manifest manifest, FileInstance instance){
			// get directory and filename 
			string directory = Path.GetDirectoryName(instance.Name);

			// With no directory part the file goes under Dir[0], the template's root row.
			Manifest.DirRow dirRow = (directory == null || directory.Length == 0) ? manifest.Dir[0] : FindDirRow(manifest, directory, true);
			// Order matters: the directory first, then the file under it, then the shared Inst for
			// the checksum, then the link between them. Adding the same file and checksum a second
			// time returns the existing link with its original attributes and times.
			Manifest.FileRow fileRow = FindFileRow(manifest, dirRow, Path.GetFileName(instance.Name), instance.Type, true);
			Manifest.InstRow instRow = FindInstanceRow(manifest, instance, true);
			Manifest.FileInstRow fileInstRow = FindFileInstanceRow(manifest, fileRow, instRow, instance, true);

			return fileInstRow;
		}

		public static FileInstance[] EnumInstancesForFile(Manifest manifest, string filePath, bool includePurgeable){
			ArrayList arrayList = new ArrayList();

			// A bare file name gives an empty directory string, for which FindDirRow returns null,
			// so this method throws for files directly under the root.
			Manifest.DirRow dirRow = FindDirRow(manifest, Path.GetDirectoryName(filePath), false);
			if(dirRow == null) throw new ArgumentException("Directory doesn't exist");

			// The item type only matters when a row is created. Here the lookup is by directory
			// and name alone.
			Manifest.FileRow fileRow = FindFileRow(manifest, dirRow, Path.GetFileName(filePath), Uri.UriSchemeFile, false);
			if(fileRow == null) throw new ArgumentException("File doesn't exist");

			Manifest.FileInstRow[] fileInstRows = (Manifest.FileInstRow[])fileRow.GetChildRows("File_FileInst");
			foreach(Manifest.FileInstRow fileInstRow in fileInstRows){
				Manifest.InstRow instRow = manifest.Inst.FindByid(fileInstRow.instId);

				if(instRow == null){ 
					DBG.ERROR( "Failed to find instance row: " + fileInstRow.instId ); 
					throw new ApplicationException("data integrity error"); 
				}

				// Stored times are FILETIME values, and FromFileTime turns them back into local
				// DateTimes.
				FileInstance fileInstance = new FileInstance( filePath, instRow.checksum, (FileAttributes)fileInstRow.fAttrs, DateTime.FromFileTime( fileInstRow.cTime ), DateTime.FromFileTime( fileInstRow.mTime ), instRow.len, instRow.id, fileRow.deleted );

				if( includePurgeable ){
					arrayList.Add( fileInstance );
				}else if( !instRow.IsNull( "purgeable" ) && !instRow.purgeable ){
					arrayList.Add( fileInstance );
				}
			}

			// Returns the links in the reverse of the order GetChildRows gave them.
			arrayList.Reverse();
			return (FileInstance[])arrayList.ToArray(typeof(FileInstance));
		}

		public static FileInstance[] EnumPurgeableInstancesForFile(Manifest manifest, string filePath){
			ArrayList arrayList = new ArrayList();

			Manifest.DirRow dirRow = FindDirRow(manifest, Path.GetDirectoryName(filePath), false);
			if(dirRow == null) throw new ArgumentException("Directory doesn't exist");

			Manifest.FileRow fileRow = FindFileRow(manifest, dirRow, Path.GetFileName(filePath), Uri.UriSchemeFile, false);
			if(fileRow == null) throw new ArgumentException("File doesn't exist");

			Manifest.FileInstRow[] fileInstRows = (Manifest.FileInstRow[])fileRow.GetChildRows("File_FileInst");
			foreach(Manifest.FileInstRow fileInstRow in fileInstRows){
				Manifest.InstRow instRow = manifest.Inst.FindByid(fileInstRow.instId);

				if(instRow == null){ 
					DBG.ERROR( "Failed to find instance row: " + fileInstRow.instId ); 
					throw new ApplicationException("data integrity error"); 
				}

				if( !instRow.IsNull( "purgeable" ) && instRow.purgeable ){
					// Unlike EnumInstancesForFile, the name is rebuilt from the tree by
					// GetFullPath rather than copied from the argument.
					FileInstance fileInstance = new FileInstance( GetFullPath( fileRow ), instRow.checksum, (FileAttributes)fileInstRow.fAttrs, DateTime.FromFileTime( fileInstRow.cTime ), DateTime.FromFileTime( fileInstRow.mTime ), instRow.len, instRow.id, fileRow.deleted );
					arrayList.Add( fileInstance );
				}
			}

			return (FileInstance[])arrayList.ToArray(typeof(FileInstance));
		}

		public static string[] EnumDeletedFiles(Manifest manifest){
			ArrayList arrayList = new ArrayList();

			// Uses the file row's deleted flag, which MarkFilePurgeable sets, not the row state.
			DataRow[] rows = manifest.File.Select("deleted = true");
			foreach(DataRow row in rows){
				Manifest.FileRow fileRow = (Manifest.FileRow)row;
				string fileName = GetFullPath( fileRow );
				arrayList.Add(fileName);
			}

			return (string[])arrayList.ToArray(typeof(string));
		}

		public static string[] EnumFilesForDirectory(Manifest manifest, string directoryName)
		{ return EnumFilesForDirectory(manifest, directoryName, Uri.UriSchemeFile); }

		public static string[] EnumFilesForDirectory(Manifest manifest, string directoryName, string itemType){
			ArrayList arrayList = new ArrayList();

			Manifest.DirRow dirRow = null;

			// A null or empty name means the root directory.
			if(directoryName == null || directoryName.Length == 0) dirRow = manifest.Dir[0];
			// root directory
			else dirRow = FindDirRow(manifest, directoryName, false);

			if(dirRow == null) throw new ArgumentException("Directory doesn't exist");

			Manifest.FileRow[] fileRows = dirRow.GetFileRows();
			foreach(Manifest.FileRow fileRow in fileRows){
				// Files with no type match any requested type, and the type comparison ignores
				// case.
				if(fileRow.itemType == null || fileRow.itemType == String.Empty || 
					String.Compare(fileRow.itemType, itemType, true) == 0){
					string fileName = fileRow.name;
					arrayList.Add(fileName);
				}
			}

			return (string[])arrayList.ToArray(typeof(string));
		}

		public static string[] EnumDirectoriesForDirectory(Manifest manifest, string directoryName){
			ArrayList arrayList = new ArrayList();

			Manifest.DirRow dirRow = null;

			// As in EnumFilesForDirectory, a null or empty name selects the root; only the names
			// of direct children are listed.
			if(directoryName == null || directoryName.Length == 0) dirRow = manifest.Dir[0];		// root directory
			else dirRow = FindDirRow(manifest, directoryName, false);

			if(dirRow == null) throw new ArgumentException("Directory doesn't exist");

			Manifest.DirRow[] dirRows = dirRow.GetDirRows();
			foreach(Manifest.DirRow childDirRow in dirRows){
				string fileName = childDirRow.name;
				arrayList.Add(fileName);
			}
			return (string[])arrayList.ToArray(typeof(string));
		}

		/// <summary>
		/// Only the first link whose instance checksum matches exactly is removed.
		/// </summary>
		public static void RemoveInstance(Manifest manifest, string filePath, string checksum ){ 
			Manifest.FileRow fileRow = FindFileRow(manifest, filePath, false);

			if(fileRow != null){
				lock(manifest){
					Manifest.FileInstRow[] fileInstRows = (Manifest.FileInstRow[])fileRow.GetChildRows("File_FileInst");
					foreach(Manifest.FileInstRow fileInstRow in fileInstRows){
						Manifest.InstRow instRow = manifest.Inst.FindByid(fileInstRow.instId);
						if(instRow == null){ 
							DBG.ERROR( "Failed to find instance row: " + fileInstRow.instId ); 
							throw new ApplicationException("Data integrity error"); 
						}

						if( String.Compare( instRow.checksum, checksum ) == 0 ){
							fileInstRow.Delete();

							// if it's the last instance, delete instance record too
							Manifest.FileInstRow[] childRows = (Manifest.FileInstRow[])instRow.GetChildRows( "InstFileInst" );
							if( childRows.Length == 0 ) instRow.Delete();

							break; // found it so exit loop
						} 
					}

					// Commits the removals and also every other pending change in the manifest.
					manifest.AcceptChanges();
				}
			}else{
				throw new ArgumentException("File Path not found");
			}

		}

		public static void RemoveDirectory(Manifest manifest, string directoryPath){
			Manifest.DirRow dirRow = FindDirRow(manifest, directoryPath, false);
			if(dirRow != null){
				lock(manifest){
					// The row is deleted and committed straight away; what happens to child rows
					// depends on the manifest's relation settings.
					dirRow.Delete();
					manifest.AcceptChanges();
				}
			}else{
				throw new ArgumentException("Directory Path not found");
			}
		}

		public static void RemoveFile(Manifest manifest, string filePath){
			Manifest.FileRow fileRow = FindFileRow(manifest, filePath, false);
			if(fileRow != null){
				lock(manifest){
					fileRow.Delete();
					manifest.AcceptChanges();
				}
			}else{
				throw new ArgumentException("file path not found");
			}
		}

		/// <summary>
		/// The flag lives on the shared Inst row, so every file linked to that instance sees the
		/// change. An unknown instance id changes nothing, and no AcceptChanges is called.
		/// </summary>
		public static void MarkInstancePurgeable( Manifest manifest, FileInstance instance, bool purgeable ){
			Manifest.FileRow fileRow = FindFileRow(manifest, instance.Name, false);
			if(fileRow == null) throw new ArgumentException( "file doesn't exist" );

			Manifest.FileInstRow[] fileInstRows = (Manifest.FileInstRow[])fileRow.GetChildRows("File_FileInst");
			foreach(Manifest.FileInstRow fileInstRow in fileInstRows){
				if( fileInstRow.instId == instance.InstanceID ){
					fileInstRow.InstRow.purgeable = purgeable;
					break;
				}
			}
		}
		
		/// <summary>
		/// Sets the file row's deleted flag; a path that is not found is ignored without error.
		/// </summary>
		public static void MarkFilePurgeable( Manifest manifest, string filePath, bool deleted ){
			Manifest.FileRow fileRow = FindFileRow(manifest, filePath, false);
			if(fileRow != null) fileRow.deleted = deleted;
		}

		/// <summary>
		/// As with files, this sets the directory row's deleted flag and ignores a missing path.
		/// </summary>
		public static void MarkDirPurgeable( Manifest manifest, string dirPath, bool deleted ){
			Manifest.DirRow dirRow = FindDirRow(manifest, dirPath, false);
			if(dirRow != null) dirRow.deleted = deleted;
		}

		public static void MoveFile(Manifest manifest, string oldPath, string newPath){
			string oldFilename = Path.GetFileName( oldPath );
			string newFilename = Path.GetFileName( newPath );

			Manifest.FileRow fileRow = FindFileRow(manifest, oldPath, false);
			if(fileRow == null) throw new ArgumentException("old path doesn't exist");

			// Names are compared ignoring case, so a change of case alone, such as "a.txt" to
			// "A.txt", keeps the old name.
			if(String.Compare(oldFilename, newFilename, true) != 0)
				fileRow.name = newFilename;

			string oldDirectory = Path.GetDirectoryName( oldPath );
			string newDirectory = Path.GetDirectoryName( newPath );

			// A different parent directory is created if missing and the row is reattached to it,
			// keeping its links to instances.
			if(String.Compare(oldDirectory, newDirectory, true) != 0){
				Manifest.DirRow newDirRow = FindDirRow(manifest, newDirectory, true);
				fileRow.SetParentRow((DataRow)newDirRow);
			}
		}

		public static void MoveDirectory(Manifest manifest, string oldPath, string newPath){
			string oldDirname = Path.GetFileName( oldPath );
			string newDirname = Path.GetFileName( newPath );

			Manifest.DirRow dirRow = FindDirRow(manifest, oldPath, false);
			if(dirRow == null) throw new ArgumentException("old path doesn't exist");

			// Renaming and reparenting work as in MoveFile. Child rows refer to this row by id, so
			// the whole subtree moves with it.
			if(String.Compare(oldDirname, newDirname, true) != 0) dirRow.name = newDirname;

			string oldDirectory = Path.GetDirectoryName( oldPath );
			string newDirectory = Path.GetDirectoryName( newPath );

			if(String.Compare(oldDirectory, newDirectory, true) != 0){
				Manifest.DirRow newDirRow = FindDirRow(manifest, newDirectory, true);
				dirRow.SetParentRow((DataRow)newDirRow);
			}
		}

		public static bool DirectoryExists(Manifest manifest, string directoryPath){
			Manifest.DirRow dirRow = FindDirRow(manifest, directoryPath, false);
			return ( dirRow != null );
		}

		public static bool FileExists(Manifest manifest, string filePath){
			Manifest.FileRow fileRow = FindFileRow(manifest, filePath, false);
			return ( fileRow != null );
		}


		///////////////////////////////////////////////////////////////////////
		// Instance Retrieval Functions
		///////////////////////////////////////////////////////////////////////

		// returns the restore instance instance for the specified file/instanceId,
		public static FileInstance GetInstanceByFileAndId( Manifest manifest, string filePath, long instanceId ){
			// The loop below does not stop early, so if several links share the id, the last one
			// wins.
			FileInstance restoreRestoreInstanceInstance = null;

			// connect it all from manifest
			Manifest.FileInstRow fileInstRow = null;

			Manifest.FileRow fileRow = FindFileRow(manifest, filePath, false);
			if(fileRow == null) throw new ArgumentException("file doesn't exist");
			// yank the appropriate instance
			foreach(Manifest.FileInstRow tmpInstRow in fileRow.GetChildRows("File_FileInst")){

				if(tmpInstRow.instId == instanceId)
					fileInstRow = tmpInstRow;
			}

			// if we found the instance
			if( fileInstRow != null){
				// find corresponding instance record, description and checksum are there
				Manifest.InstRow instRow = manifest.Inst.FindByid(fileInstRow.instId);

				if(instRow == null){ 
					DBG.ERROR( "Failed to find instance row: " + fileInstRow.instId ); 
					// Unlike the Enum methods, a missing Inst row gives null here rather than an
					// exception.
					return null; 
				}

				// Only the file name part of the path is stored, not the full path.
				restoreRestoreInstanceInstance = new FileInstance( Path.GetFileName( filePath ), instRow.checksum, (FileAttributes)fileInstRow.fAttrs, DateTime.FromFileTime( fileInstRow.cTime ), DateTime.FromFileTime( fileInstRow.mTime ), instRow.len, instRow.id, fileRow.deleted );
			}

			return restoreRestoreInstanceInstance;
		}

		// returns the instance instance for the specified file/checksum,
		public static FileInstance GetInstanceByFileChecksum( Manifest manifest, 
															string filePath, 
															string checksum ){
			FileInstance instanceInstance = null;

			// connect it all from manifest
			Manifest.FileInstRow fileInstRow = null;

			// Unlike GetInstanceByFileAndId, a missing file gives null rather than an exception.
			Manifest.FileRow fileRow = FindFileRow(manifest, filePath, false);

			if(fileRow != null){
			// yank the appropriate instance
				foreach(Manifest.FileInstRow tmpInstRow in fileRow.GetChildRows("File_FileInst")){

					fileInstRow = tmpInstRow;
					Manifest.InstRow tmpInstanceRow = manifest.Inst.FindByid(fileInstRow.instId);

					if(tmpInstanceRow == null){ 
						DBG.ERROR( "Failed to find instance row: " + fileInstRow.instId ); 
						return null; 
					}

					// Every link is checked; with several matches the last one is returned, and
					// with no match the result is null.
					if( string.Compare( tmpInstanceRow.checksum, checksum ) == 0 )
						instanceInstance = new FileInstance( Path.GetFileName( filePath ), tmpInstanceRow.checksum, (FileAttributes)fileInstRow.fAttrs, DateTime.FromFileTime( fileInstRow.cTime ), DateTime.FromFileTime( fileInstRow.mTime ), tmpInstanceRow.len, tmpInstanceRow.id, fileRow.deleted );
				}
			}

			return( instanceInstance );
		}

		public static bool InstanceExistsForFile( Manifest manifest, string filePath, string checksum ){
			FileInstance instance = GetInstanceByFileChecksum( manifest, filePath, checksum );
			return ( instance != null );
		}

		public static FileInstance GetLatestInstanceForFile(Manifest manifest, string filePath){
			Manifest.FileRow fileRow = FindFileRow(manifest, filePath, false);
			if(fileRow == null) throw new ArgumentException("file doesn't exist");

			Manifest.FileInstRow[] fileInstRows = fileRow.GetFileInstRows();
			// The last link in the file's child rows is taken as the latest. A file with no links
			// throws IndexOutOfRangeException.
			Manifest.FileInstRow fileInstRow = fileInstRows[fileInstRows.Length - 1];
			Manifest.InstRow instRow = manifest.Inst.FindByid(fileInstRow.instId);

			FileInstance restoreRestoreInstanceInstance = 
				new FileInstance( filePath, 
				instRow.checksum, 
				(FileAttributes)fileInstRow.fAttrs, 
				DateTime.FromFileTime( fileInstRow.cTime ), 
				DateTime.FromFileTime( fileInstRow.mTime ), 
				instRow.len, 
				instRow.id, 
				fileRow.deleted );

			return restoreRestoreInstanceInstance;
		}

		///////////////////////////////////////////////////////////////////////
		// Manifest Statistics
		///////////////////////////////////////////////////////////////////////
		[ CLSCompliant( false ) ]
		public static ulong CalculateTotalFileSize( Manifest manifest, string basePath )
		{
			// Sums the compressed length of each Inst row not marked Deleted. Instances shared by
			// several files count once.
			long totalSize = 0;
			
			// total all instance compressed sizes from all file instances
			lock( manifest )
			{
				if( basePath != null ) throw new NotImplementedException( "summing from base path not implemented.  Pass null instead" );

				foreach (Manifest.InstRow row in manifest.Inst.Rows) 
				{
					if ( row.RowState != DataRowState.Deleted )
						totalSize += row.complen;
				}
			}

			return (ulong) totalSize;
		}

		[ CLSCompliant( false ) ]
		public static ulong CalculateFileCount( Manifest manifest, string basePath )
		{
			if( basePath != null ) throw new NotImplementedException( "summing from base path not implemented.  Pass null instead" );

			// Counts every file row, including those whose deleted flag is set or that are marked
			// Deleted but not yet accepted.
			return (ulong)manifest.File.Count;
		}

		///////////////////////////////////////////////////////////////////////
		// Other maintenance
		///////////////////////////////////////////////////////////////////////
		public static void SetProperty( Manifest manifest, string propertyName, string propertyValue ){
			// Adds under Properties[0], the template's "base" row. No existing name is checked, so
			// a repeated call adds a second row, and GetProperty returns the first row whose name
			// matches ignoring case.
			manifest.Property.AddPropertyRow( propertyName, propertyValue, manifest.Properties[0] );
		}

		public static string GetProperty( Manifest manifest, string propertyName ){
			Manifest.PropertiesRow baseProperties = manifest.Properties.FindByname( "base" );

			foreach( Manifest.PropertyRow row in baseProperties.GetPropertyRows() ){
				if( string.Compare( row.name, propertyName, true ) == 0 )
					return row.value;
			}

			// A missing property reads as an empty string, so it cannot be told apart from one set
			// to empty.
			return string.Empty;
		}

		///////////////////////////////////////////////////////////////////////
		// private helpers
		///////////////////////////////////////////////////////////////////////
		private static string GetFullPath(Manifest.FileRow fileRow){
			// Builds a path relative to the root with no leading separator. A file "b.txt" in "a"
			// under the root gives "a" + separator + "b.txt", and the loop stops at the root's id
			// 0.
			StringBuilder sb = new StringBuilder(fileRow.name);

			Manifest.DirRow parentDirRow = fileRow.DirRow;
			while(parentDirRow.id != 0){
				sb.Insert(0, Path.DirectorySeparatorChar);
				sb.Insert(0, parentDirRow.name);
				parentDirRow = parentDirRow.DirRowParent;
			}

			return sb.ToString();
		}

		private static Manifest.DirRow FindDirRow( Manifest manifest, string directoryPath, bool createIfMissing ){
			Manifest.DirRow dirRow = null;

			// split up the folders
			string[] folders = directoryPath.Split( Path.DirectorySeparatorChar );
			// The walk starts at the root's id of 0.
			long parentId = 0;

			foreach( string folder in folders ){
				// empty folders are returned if the directory path is separated
				// by more than one Path.DirectorySeparatorChar.  Not sure what to do here
				// so I'm going to silently let it go
				if( folder.Length > 0 ){
					string f = folder;
					dirRow = FindDirRow( manifest, parentId, f, createIfMissing );
					// When rows are not being created, the first missing segment ends the search
					// with null.
					if( dirRow == null ) return null;

					parentId = dirRow.id;
				}
			}

			return dirRow;
		}

		private static Manifest.DirRow FindDirRow(Manifest manifest, long parentId,  string dirName, bool createIfMissing){
			// top level directories can't be found by id (as far as I can tell
			// otherwise I could look by id (parentId)
			if ( parentId == 0 ){
				// look for directory
				int foundRow = manifest.Dir.DefaultView.Find(new Object[]{0, dirName});

				if(foundRow != -1)
					return (Manifest.DirRow)manifest.Dir.DefaultView[foundRow].Row;
				else
					return createIfMissing ? CreateDirRow(manifest, parentId, dirName) : null;
			}
			else
			{
				// If the parent id has no row, a new directory is still created when requested,
				// passing that id to CreateDirRow.
				Manifest.DirRow kid = manifest.Dir.FindByid( parentId );
				if (kid != null)
				{
					int foundRow = manifest.Dir.DefaultView.Find( new Object[] {kid.id, dirName} );
					if (foundRow != -1)
						return (Manifest.DirRow) manifest.Dir.DefaultView[foundRow].Row;
					else
						return createIfMissing ? CreateDirRow(manifest, parentId, dirName) : null;
				}
				else
					return createIfMissing ? CreateDirRow(manifest, parentId, dirName) : null;
			}
		}

		private static Manifest.DirRow CreateDirRow(Manifest manifest, long parentId, string dirName){
			lock(manifest){
				// FindByid(0) returns the template root, so new top-level directories get the root
				// as their parent.
				Manifest.DirRow kidRow = manifest.Dir.FindByid( parentId );
				Manifest.DirsRow dirsRow = (Manifest.DirsRow)manifest.Dirs.Rows[0];

				// New directories start with deleted set to false and belong to the single Dirs
				// container row.
				return manifest.Dir.AddDirRow(kidRow, dirName, false, dirsRow);
			}
		}

		private static Manifest.FileRow FindFileRow(Manifest manifest, string filePath, bool createIfMissing){
			Manifest.FileRow fileRow = null;

			Manifest.DirRow dirRow = FindDirRow( manifest, 
							Path.GetDirectoryName( filePath ), 
							createIfMissing );
			
			if ( dirRow != null ){
				fileRow = FindFileRow(manifest, dirRow, 
							Path.GetFileName( filePath ),
							Uri.UriSchemeFile,
							createIfMissing);
			}

			return fileRow;
		}

		private static Manifest.FileRow FindFileRow(Manifest manifest, Manifest.DirRow parentDirRow,
			string itemName, string itemType, bool createIfMissing){
			// HACK: what if more than one file with the same name, different type/protocol...???
			// look for file 
			int foundRow = manifest.File.DefaultView.Find(new Object[] {parentDirRow.id, itemName});
			if(foundRow != -1)
				return (Manifest.FileRow)manifest.File.DefaultView[foundRow].Row;
			else
				return createIfMissing ? CreateFileRow(manifest, parentDirRow, itemName, itemType) : null;
		}

		private static Manifest.FileRow CreateFileRow(Manifest manifest, Manifest.DirRow parentDirRow, string fileName){
			return CreateFileRow(manifest, parentDirRow, fileName, Uri.UriSchemeFile);
		}
		private static Manifest.FileRow CreateFileRow(Manifest manifest, Manifest.DirRow parentDirRow, string itemName, string itemType){
			lock(manifest){
				// Every file row belongs to the single Files container from the template.
				Manifest.FilesRow filesRow = (Manifest.FilesRow)manifest.Files.Rows[0];
				 return manifest.File.AddFileRow( parentDirRow, itemName, false, itemType, filesRow);
			}
		}
		
		private static Manifest.InstRow  FindInstanceRow(Manifest manifest, FileInstance instance, bool createIfMissing){
			// FindRows uses the checksum sort key set when the manifest was created or read.
			DataRowView[] foundRows = manifest.Inst.DefaultView.FindRows(instance.Checksum);
			
			if(foundRows.Length > 0){
				foreach(DataRowView r in foundRows ){
					Manifest.InstRow instRow = (Manifest.InstRow)r.Row;
					DBG.VERBOSE("Comparing " + instance.Checksum + " to " + instRow.checksum);
					// string.Compare here is case-sensitive, so a row the view matched ignoring
					// case is skipped and a new Inst is created instead.
					if(string.Compare(instRow.checksum, instance.Checksum) == 0 ) return instRow;
				}
			}

			return createIfMissing ? CreateInstanceRow( manifest, instance ) : null;
		}

		private static Manifest.InstRow CreateInstanceRow( Manifest manifest, FileInstance instance ){
			// create instance row
			lock(manifest){
				Manifest.InstancesRow instancesRow = (Manifest.InstancesRow)manifest.Instances.Rows[0];

				// New instances start with purgeable set to false, so EnumInstancesForFile
				// includes them by default.
				Manifest.InstRow instRow = manifest.Inst.AddInstRow( instance.Checksum, 
					instance.Length, 
					instance.CompressedLength, 
					false, 
					instancesRow );
			
				return( instRow );
			}
		}

		private static Manifest.FileInstRow FindFileInstanceRow(Manifest manifest, 
			Manifest.FileRow fileRow,
			Manifest.InstRow instanceRow,
			FileInstance instance,
			bool createIfMissing )
		{
			Manifest.FileInstRow[] fileInstRows = (Manifest.FileInstRow[])fileRow.GetChildRows("File_FileInst");
			foreach(Manifest.FileInstRow fileInstRow in fileInstRows){
				// A file gets one link per instance; an existing pair is reused.
				if(fileInstRow.instId == instanceRow.id) return (fileInstRow);
			}

			return createIfMissing ? CreateFileInstanceRow(manifest, fileRow, instanceRow, instance) : null;
		}

		private static Manifest.FileInstRow CreateFileInstanceRow( Manifest manifest, Manifest.FileRow fileRow, Manifest.InstRow instanceRow, FileInstance instance ){
			lock(manifest){
				// Attributes are stored as int and times as FILETIME values, which the readers
				// turn back with FromFileTime.
				return manifest.FileInst.AddFileInstRow( instanceRow,
					(int)instance.Attributes, 
					instance.CreationTime.ToFileTime(), 
					instance.LastWriteTime.ToFileTime(), 
					fileRow );
			}
		}
	}
}
