using System;
using System.Collections;
using System.IO;

namespace Galvilix.Utility
{	
	/// <summary>
	/// Helper methods for tagging
	/// </summary>
	public class TaggingDBHelper
	{
		/// <summary>
		/// Insert a PC path into the DB
		/// </summary>
		/// <param name="path">String containing complete directory information of the file which metadata needs to be extracted.</param>
		public static void InsertTag(string path)
		{
			// Called before anything else, so each file may wait here whatever its type, even if
			// it is later skipped.
			BackedOff.Instance.BackOffNeeded();
			try
			{
				string ObjExt = System.IO.Path.GetExtension(path);				
				// ToLower makes the lookup case-insensitive, so ".JPG" and ".jpg" map to the same
				// type. A file with no extension yields an empty string here.
				switch (TaggingDBExtensionHelper.GetFileType(ObjExt.ToLower()))
				{
					case FileAppType.UNAVAILABLE:
						DBG.VERBOSE("Tag info not available for " + path);
						break;
				
					case FileAppType.IMAGE:
						OSVersion.GetOSVersion();
						DBG.VERBOSE("Retrieving JPEG tag info for " + path);
						ImageTaggingInfo iti = new ImageTaggingInfo(path); 
						InsertTag(path, iti);
						break;
				}
			}
			catch(Exception e)
			{
				// This exceptionhandling should prevent the DB process from crashing
				DBG.VERBOSE("Couldn't retrieve tag information for " + path + " : " + e.ToString()); 
			}
		}

		/// <summary>
		/// Insert a PC path into the DB
		/// </summary>
		/// <param name="path">Complete path to insert into the DB</param>
		/// <param name="iti">Tags related to the path</param>
		public static void InsertTag(string path, ImageTaggingInfo iti) 
		{
			ArrayList taglist = new ArrayList();
			
			DBG.VERBOSE("Retrieving tags for: " + path);
			if (iti.Title != null && !iti.Title.Equals(String.Empty)) 
			{ 
				String[] tar = { iti.Title, "Title" };
				taglist.Add(tar); 
			}
			if (iti.Keywords != null && !iti.Keywords.Equals(String.Empty)) 
			{ 
				String[] tar = { iti.Keywords, "Keywords" };
				taglist.Add(tar); 
			}
			// Unlike the other text fields, an empty Subject is still stored; only null is left
			// out.
			if (iti.Subject != null) 
			{ 
				String[] tar = { iti.Subject, "Subject" };
				taglist.Add(tar); 
			}
			if (iti.Author != null && !iti.Author.Equals(String.Empty)) 
			{ 
				String[] tar = { iti.Author, "Author" };
				taglist.Add(tar); 
			}
			// A rating of zero is stored; only negative values are skipped.
			if (iti.Rating >= 0) 
			{ 
				String[] tar = { iti.Rating.ToString(), "Rating" };
				taglist.Add(tar); 
			}
			if (iti.Comments != null && !iti.Comments.Equals(String.Empty)) 
			{ 
				String[] tar = { iti.Comments, "Comments" };
				taglist.Add(tar);
			}
				
			// A file with no usable tags never reaches the database.
			if (taglist.Count > 0) 
			{
				TaggingDB.Instance.InsertTags(taglist, path);
			}
			DBG.VERBOSE("Tags retrieved for: " + path);
		}

		/// <summary>
		/// Recursive function that retrieves all of the files that are in the directory sent in the path parameter.
		/// </summary> 
		/// <param name="path">fully qualified directory from which to receive all the files thru recursion.</param>
		public static void GetFolderTags(string path)
		{
			try
			{
				// Returns files and folders together; the loop below tells them apart.
				string[] filenames = Directory.GetFileSystemEntries(path);
				
				DBG.VERBOSE("VerifyDirectory::VerifyDirectory() - Number of items = " + filenames.Length + " for path = " + path);

				foreach (string filename in filenames)
				{
					try
					{
						if (Directory.Exists(filename))
						{   
							// Only append the directory separator if it doesn't already exist.
							string temp = filename.EndsWith(@"\") ? filename : filename + Path.DirectorySeparatorChar;
							// Recurses once per directory level, so stack depth grows with the
							// depth of the tree. Each subfolder gets its own try/catch, so an
							// unreadable subfolder is logged and the walk carries on with its
							// siblings.
							GetFolderTags(temp);
						}
						else if (File.Exists(filename))
						{
							// Go extract the tag off the file
							InsertTag(filename.ToString());
						}
					}
					catch (PathTooLongException)
					{
						// Only this entry is skipped. Any other exception from this entry ends the
						// loop, and the remaining entries of this folder are never visited.
						DBG.ERROR("Path too long.  Skipping: " + filename);
						continue;
					}
				}
			}
			catch(System.ObjectDisposedException ode)
			{
				DBG.ERROR(ode.ToString());
			}
			catch(System.Exception ex)
			{
				DBG.ERROR(ex.ToString());
			}
		}
	} 
}
