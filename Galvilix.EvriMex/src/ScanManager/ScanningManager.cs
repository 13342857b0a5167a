/*
 * Tallies files in a set of folders and sorts the per-extension results into image, movie, music,
 * document and other categories, using extension lists loaded at construction. Callers set the
 * folders with AddDirectoryToScan and then call StartScanning, which starts an FSTally2Command.
 * Each progress notification from that command rebuilds mFileTypeCollection, and completion hands
 * the same table on. That table maps each category to a table of extension tallies, and each
 * "<category>TotalTally" string to the category's sum.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;

using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.UI;
using Galvilix.EvriMex.Utility;
using Galvilix.Utility;

namespace Galvilix.EvriMex.ScanManager
{
	/// <summary>
	/// Both delegates receive mFileTypeCollection itself, not a copy, so a handler that keeps it
	/// sees later updates.
	/// </summary>
	public delegate void ScanningHandler(Hashtable result);
	public delegate void ScanningFinished(Hashtable result);

	/// <summary>
	/// Manages the return values from <see cref="FSTally2Command"/> to tally the
	/// files and bytes of each file type in the scanned directories.
	/// </summary>
	public class ScanningManager
	{
		#region members
		FSTally2Command mCmdAllFileTypes = null;
		ArrayList mDirectories = null;
		
		// Extensions
		ArrayList mImageExtensions = null;
		ArrayList mOfficeExtensions = null;
		ArrayList mSongsExtensions = null;
		ArrayList mVideoExtensions = null;

		ISynchronizeInvoke mParent = null;
		#endregion

		#region constructors
		/// <summary>
		/// Initializes an instance of <see cref="ScanningManager"/>
		/// </summary>
		/// <param name="p">An instance of <see cref="ISynchronizeInvoke"/></param>
		public ScanningManager(ISynchronizeInvoke p)
		{
			mParent = p;
			mDirectories = new ArrayList();
			InitializeFileExtensions();
		}
		#endregion

		#region public methods
		/// <summary>
		/// Sets the directories to scan.
		/// </summary>
		/// <param name="dir">File Paths</param>
		public void AddDirectoryToScan(ArrayList dir)
		{
			// Replaces the whole list rather than appending to it. The list must hold only
			// strings, because StartScanning converts it with ToArray(typeof(string)), which
			// throws on any other element type.
			mDirectories = dir;
		}

		public FSTally2Command GetFileTally()
		{
			return mCmdAllFileTypes;
		}

		#endregion

		#region private methods
		/// <summary>
		/// To retrieve the Known file extensions from the database.
		/// </summary>
		private void InitializeFileExtensions()
		{
			try
			{
				// All four lookups finish before any list is assigned, so if one throws, all four
				// lists stay null. Every later classification then throws, and
				// UpdateFileTypeCollection logs it and skips the rest of that report.
				string[] ImageFileTypes = KnownApplicationsHelper.Instance.GetFileTypes(new Guid("4510D4AF-2510-402C-80B5-BAE99A74DDEE"));
				string[] VideoFileTypes = KnownApplicationsHelper.Instance.GetFileTypes(new Guid("951B8A15-B83B-4AD3-B0D6-0F0D594F6B12"));
				string[] OfficeFileTypes = KnownApplicationsHelper.Instance.GetFileTypes(new Guid("9C7D0D25-8943-45E9-A484-951A8F6A2315"));
				string[] MusicFileTypes = KnownApplicationsHelper.Instance.GetFileTypes(new Guid("49475A5B-129F-4AC9-A528-8412B453B561"));

				mImageExtensions = new ArrayList(ImageFileTypes);
				mVideoExtensions = new ArrayList(VideoFileTypes);
				mOfficeExtensions = new ArrayList(OfficeFileTypes);
				mSongsExtensions = new ArrayList(MusicFileTypes);
			}
			catch (Exception eInitializeFileExtensions)
			{
				DBG.VERBOSE("ScanningManager::SetScannableFileTypes() " + eInitializeFileExtensions.ToString());
			}
		}

		/// <summary>
		/// This method just initiates the scanning for specified path and launches
		/// a Workhorse command.
		/// </summary>
		public void StartScanning()
		{
			try
			{
				String[] FolderArray = null;
				// With a null list, FolderArray stays null and MakeRules throws on its foreach
				// while the arguments are built. The catch below logs it, and no scan starts.
				if (mDirectories != null)
					FolderArray = (string[])mDirectories.ToArray(typeof(string));

				FSTally2 mFSTally2 = new FSTally2(false);

				// The exclude directories come from MakeRules: the default rules plus one include
				// rule per start folder, reduced by ExclusionPathsForRules to the exclusion paths
				// they carry.
				mCmdAllFileTypes = new FSTally2Command(
					mParent,						// The object that will perform BeginInvoke
					mFSTally2,						// The object that provides the method
	
					FolderArray,					// The start directories

					true,							// Recurse include directories
					(string[])null,					// Include files pattern(s) NOT USED
					(string)null,					// Exclude files pattern(s)
					ProcessingRulesHelper.ExclusionPathsForRules(MakeRules(FolderArray)), // exclude directories
					Blacklist.Instance,				// blacklist
					false,		// Skip backup checks if all files are uploaded
					true);							// Strong typing

				// Handlers are attached before Start. A second StartScanning attaches them to a
				// new command, while the earlier command keeps its own handlers and still writes
				// into the same table.
				mCmdAllFileTypes.Notify += new FSTally2Command.Tally2ProgressEventHandler(Scanning_AllFileTypes);
				mCmdAllFileTypes.Completed +=new EventHandler(mCmdAllFileTypes_Completed);
				mCmdAllFileTypes.Start();
			}
			catch(Exception eScanning)
			{
				DBG.VERBOSE("ScanningManager::StartScanning() " + eScanning.ToString());
			}
		}

		private ProcessingRules MakeRules(string[] dirs)
		{
			ProcessingRules rules = new ProcessingRules();
			rules.ReadXml(ConfigManager.Instance.PathToConfig(@"config\DefaultRules.xml"));	// get 'em all, but we care about Exclude Paths

			// adding include rules
			foreach (String dir in dirs)
			{
				// A recursive spec with an empty pattern and no include or exclude lists. Each
				// rule gets a fresh GUID and takes its type from the RuleType app setting.
				PathSpec spec = new PathSpec(dir, true, string.Empty, new string[]{}, new string[]{});
				ProcessingRulesHelper.AddRuleWithFilters(rules, Guid.NewGuid(), true, false, System.Configuration.ConfigurationManager.AppSettings["RuleType"], dir, ProcessingRulesAction.Include.ToString(),Guid.Empty, new PathSpec[] { spec });

			}
			return rules;
		}
		#endregion

		#region event handlers
		public event ScanningHandler UpdateAllFileTypes;
		public event ScanningFinished ScanningFinished;

		/// <summary>
		/// Never reset between scans, so a later scan overwrites matching extensions and keeps
		/// those it does not report.
		/// </summary>
		public Hashtable mFileTypeCollection = CollectionsUtil.CreateCaseInsensitiveHashtable();

		private void mCmdAllFileTypes_Completed(Object sender, EventArgs e)
		{
			if (ScanningFinished != null)
				ScanningFinished(mFileTypeCollection);
		}

		/// <summary>
		/// Clasifies the file based on File Extensions
		/// </summary>
		/// <param name="ext">File ext</param>
		/// <returns>Enum classificaiton based on file type</returns>
		private BackUpFileTypes.FileType GetFileTypeBasedOnFileExtension(string ext)
		{
			// The key arrives star-prefixed, so ".jpg" becomes "*.jpg" and here "*.JPG".
			// ArrayList.Contains compares exactly, so only entries in that form match. Lists are
			// tried image, video, music, office, so an extension in two lists takes the earlier
			// category.
			ext = ext.ToUpper();
			if(mImageExtensions.Contains(ext))
				return BackUpFileTypes.FileType.Image;
			else if(mVideoExtensions.Contains(ext))
				return BackUpFileTypes.FileType.Movie;
			else if(mSongsExtensions.Contains(ext))
				return BackUpFileTypes.FileType.Music;
			else if(mOfficeExtensions.Contains(ext))
				return BackUpFileTypes.FileType.Document;
			else
				return BackUpFileTypes.FileType.Others;
		}

		private void UpdateFileTypeCollectionValue(BackUpFileTypes.FileType ft, DictionaryEntry item)
		{
			try
			{
				string dictKey = item.Key.ToString();
				if (mFileTypeCollection != null && mFileTypeCollection.ContainsKey(ft))
				{
					Hashtable FileTypes_Item = (Hashtable)mFileTypeCollection[ft];
					if (FileTypes_Item.ContainsKey(dictKey))
					{
						// Assignment replaces the earlier tally instead of adding to it, which is
						// why the totals are recomputed from zero. A value that is not a
						// TotalTally is stored as null.
						FileTypes_Item[dictKey] = (item.Value as TotalTally);
					}
					else
					{
						FileTypes_Item.Add(dictKey, (item.Value as TotalTally));
					}
				}
				else
				{
					// The first extension of a category creates its inner table, keyed by the enum
					// value; the category's sum lives under a separate string key.
					Hashtable FileTypes_Item = new Hashtable();
					FileTypes_Item.Add(dictKey, (item.Value as TotalTally));
					mFileTypeCollection.Add(ft, FileTypes_Item);
				}
			}
			catch (Exception ex)
			{
				DBG.VERBOSE(ex.ToString());
			}
		}

		private void UpdateFileTypeCumulativeTally(BackUpFileTypes.FileType ft)
		{
			if (mFileTypeCollection != null && mFileTypeCollection.Count > 0)
			{
				Hashtable list = (Hashtable)mFileTypeCollection[ft];
				if (!mFileTypeCollection.ContainsKey(ft.ToString() + "TotalTally"))
				{
					// Created even when the category has no extensions, so after any report all
					// five total keys exist, with zero for empty categories.
					mFileTypeCollection.Add(ft.ToString() + "TotalTally", new TotalTally((UInt64)0, (UInt64)0));
				}

				if (mFileTypeCollection.ContainsKey(ft.ToString() + "TotalTally") && list != null && list.Count > 0)
				{
					TotalTally tot = (mFileTypeCollection[ft.ToString() + "TotalTally"] as TotalTally);
					// Totals are rebuilt from scratch each time. For example, with ".jpg" at 10
					// files and 2000 bytes and ".png" at 3 files and 600 bytes, ImageTotalTally
					// becomes 13 files and 2600 bytes.
					tot.TotalBytes = 0;
					tot.TotalFiles = 0;
					foreach (DictionaryEntry item in list)
					{
						TotalTally totInfo = (item.Value as TotalTally);
						tot.Add(totInfo.TotalBytes, totInfo.TotalFiles);
					}
				}
			}
		}

		private void UpdateFileTypeCollection(Hashtable FileTypeDistribution)
		{
			try
			{
				foreach (DictionaryEntry item in FileTypeDistribution)
				{
					// Only classification uses the star form; the entry is stored under the
					// distribution's own key.
					string searchExpression = !item.Key.ToString().Contains("*") ? ("*" + item.Key.ToString()) : item.Key.ToString();
					BackUpFileTypes.FileType ft = GetFileTypeBasedOnFileExtension(searchExpression);

					switch (ft)
					{
						case BackUpFileTypes.FileType.Image:
							UpdateFileTypeCollectionValue(BackUpFileTypes.FileType.Image, item);
							break;

						case BackUpFileTypes.FileType.Movie:
							UpdateFileTypeCollectionValue(BackUpFileTypes.FileType.Movie, item);
							break;

						case BackUpFileTypes.FileType.Music:
							UpdateFileTypeCollectionValue(BackUpFileTypes.FileType.Music, item);
							break;

						case BackUpFileTypes.FileType.Document:
							UpdateFileTypeCollectionValue(BackUpFileTypes.FileType.Document, item);
							break;

						default:
							UpdateFileTypeCollectionValue(BackUpFileTypes.FileType.Others, item);
							break;
					}
				}
			}
			catch (Exception ex)
			{
				DBG.VERBOSE(ex.ToString());
			}
		}

		private void UpdateCumulativeTally()
		{
			if (mFileTypeCollection != null && mFileTypeCollection.Count > 0)
			{
				UpdateFileTypeCumulativeTally(BackUpFileTypes.FileType.Image);
				UpdateFileTypeCumulativeTally(BackUpFileTypes.FileType.Movie);
				UpdateFileTypeCumulativeTally(BackUpFileTypes.FileType.Music);
				UpdateFileTypeCumulativeTally(BackUpFileTypes.FileType.Document);
				UpdateFileTypeCumulativeTally(BackUpFileTypes.FileType.Others);
			}
		}

		private void Scanning_AllFileTypes(Object sender, FSTally2Command.Tally2ProgressEventArgs args)
		{
			try
			{
				// The distribution is read from the sending command, not from args, and the whole
				// table is reprocessed on every notification.
				FSTally2Command command = sender as FSTally2Command;
				FSTally2Info _Info = command.TallyInfo;
				Hashtable hash = _Info.FileTypeDistribution;

				UpdateFileTypeCollection(hash);
				UpdateCumulativeTally();
				if (UpdateAllFileTypes != null)
					UpdateAllFileTypes(mFileTypeCollection);
			}
			catch (Exception ex)
			{
				// Any failure while rebuilding, or in an UpdateAllFileTypes handler, is logged
				// here and does not reach the command.
				DBG.VERBOSE(ex.ToString());
			}
		}
		#endregion
	}
}
