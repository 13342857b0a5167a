using System;
using System.Resources;
using System.Globalization;
using System.Threading;
using System.IO;

using System.Management;
using Outlook = Interop.Outlook; //Added to interop Outlook
using Galvilix.Utility;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.Utility;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// Iterate the Outlook items and save to iPod.
	/// </summary>
	/// <remarks>
	/// The Microsoft.Office.Interop.Outlook.MAPIFolder refers to a specific folder in Outlook, 
	/// such as Inbox, Drafts, Calendar, etc.
	/// 
	/// The Microsoft.Office.Interop.Outlook.Items refers to a collection of Microsoft.Office.Interop.Outlook.MAPIFolders.
	/// 
	/// The Microsoft.Office.Interop.Outlook.Application.GetNamespace("MAPI") returns a NameSpace object,
	/// which is a reference to the MAPI NameSpace container
	/// 
	/// The Microsoft.Office.Interop.Outlook.MAPIFolder.Count property returns the number of items in the folder
	/// recursive structure traverses each folder, and each sub-folder of the mainfolder. Since we selected only the 
	/// mainfolder, we need to get each sub-folder's items.  When the Microsoft.Office.Interop.Outlook.Folder.Folders.Count property 
	/// equals zero, all children have been enumerated through
	/// </remarks>
	public class iPodFileStore : FSFileStore2
	{
		#region Variables

		/// <summary>
		/// The private property.
		/// </summary>
		private ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.EvriMex.FormStrings",
			System.Reflection.Assembly.GetExecutingAssembly());

		/// <summary>
		/// The private property.
		/// </summary>
		private CultureInfo ci = new CultureInfo(Branding.Instance.Language, false);

		#endregion

		#region Constructors, Deconstructors, and IDisposable Member
		/// <summary>
		/// The constructor for this class.
		/// </summary>
		/// <param name="baseDir">The base directory.</param>
		/// <param name="userDir">The user directory.</param>
		/// <param name="instanceID">The instance ID.</param>
		public iPodFileStore(string baseDir, string userDir, string instanceID) : base(baseDir, userDir, instanceID)
		{
			Thread.CurrentThread.CurrentUICulture = ci;
		}
		#endregion

		#region Outlook
		/// <summary>
		/// Iterate through each folder that matches the account.
		/// </summary>
		/// <param name="emails">The email object that handles the email.</param>
		/// <param name="folder">The folder that contains the emails.</param>
		private void ProcessEmailItems(Galvilix.Utility.OLEmail emails, Outlook.MAPIFolder folder)
		{
			int count = 0;

			try 
			{
				int currentRec = 1;
				int nPercentComplete = 0;
				string restrictFilter = OLUtility.Filter(7);

				count = folder.Items
					.Restrict(restrictFilter.ToString())
					.Count;

				DBG.VERBOSE("iPodFileStore::ProcessEmailItems() - " + 
					string.Format("Processing Email folder: {0} - Records: {1}", 
					folder.FullFolderPath.ToString(),count));

				if (count > 0)
				{
					// Restrict is called again here instead of reusing the earlier result, so the
					// loop walks a fresh filtered collection. Its length can differ from count if
					// the folder changes in between.
					foreach (object obj in folder.Items.Restrict(restrictFilter.ToString()))
					{
						//Send email to be queued for transfer.
						emails.ProcessEmailItem(obj, folder.FullFolderPath);

						// Percent is computed from a pre-increment record number, so the first
						// item reports 100/count and the last reports exactly 100. Integer
						// division truncates, so with 3 records the values are 33, 66, 100.
						nPercentComplete = (currentRec++ * 100) / count;
						string strMsg = String.Format(resourcesFormStrings.GetString("OutlookFolder.Text"),
							folder.FullFolderPath.Substring(folder.FullFolderPath.LastIndexOf(@"\") + 1));

						// Tell the Dashboard what we are doing and how far along we are
						DoNotifyProgress(strMsg, count, nPercentComplete);
					}
				}

				// Subfolders are recursed even when this folder has no matching items, so an empty
				// parent still has its children processed. An exception in any child is logged at
				// every level as it rethrows upward.
				foreach (Outlook.MAPIFolder childFolder in folder.Folders)
				{
					this.ProcessEmailItems(emails, childFolder);
				}
			} 
			catch (Exception e)
			{
				DBG.ERROR("### iPodFileStore::ProcessEmailItems() - " + e.ToString()); 
				// The exception is rethrown after logging so BackupOutlookEmail can turn it into a
				// GeneralError result code.
				throw;
			}
		}

		/// <summary>
		/// Backup Outlook emails.
		/// </summary>
		/// <param name="baseDir">The base directory.</param>
		/// <returns>The return code.</returns>
		public ResultCodes.ResultCode BackupOutlookEmail(string baseDir)
		{
            DBG.VERBOSE("In IPodBackupProvider.BackupOutlookEmail");
            try
            {
                // Only the drive root of baseDir is kept, so every Outlook item type is written
                // relative to the device root, whatever subfolder was passed in.
                baseDir = Directory.GetDirectoryRoot(baseDir);

                OLEmail emails = new OLEmail(baseDir);

                // When Connect returns false nothing is processed and the method still returns
                // Success.
                if (emails.Connect())
                {
                    this.ProcessEmailItems(emails, emails.MAPIFolder);
                }
            }
            catch (Exception e)
            {
                DBG.ERROR("### iPodFileStore::BackupOutlookEmail() - " + e.ToString()); 
                return ResultCodes.ResultCode.GeneralError;
            }
            return ResultCodes.ResultCode.Success;
		}

		

        public ResultCodes.ResultCode BackupOutlookCalendar(string baseDir)
        {
            try
            {
                baseDir = Directory.GetDirectoryRoot(baseDir);

                OLCalendar calendar = new OLCalendar(baseDir);
                // SaveToDevice runs only when QueryRecords succeeds. A failed query is reported as
                // Success, not as an error.
                if (calendar.QueryRecords())
                    calendar.SaveToDevice();
            }
            catch (Exception e)
            {
                DBG.ERROR("### iPodFileStore::BackupOutlookCalendar() - " + e.ToString()); 
                return ResultCodes.ResultCode.GeneralError;
            }
            return ResultCodes.ResultCode.Success;
        }

        public ResultCodes.ResultCode BackupOutlookContacts(string baseDir)
        {
            try
            {
                baseDir = Directory.GetDirectoryRoot(baseDir);

                OLContact contacts = new OLContact(baseDir);
                if (contacts.QueryRecords())
                    contacts.SaveToDevice();
            }
            catch (Exception e)
            {
                DBG.ERROR("### iPodFileStore::BackupOutlookContacts() - " + e.ToString()); 
                return ResultCodes.ResultCode.GeneralError;
            }
            return ResultCodes.ResultCode.Success;
        }

        public ResultCodes.ResultCode BackupOutlookTasks(string baseDir)
        {
            try
            {
                baseDir = Directory.GetDirectoryRoot(baseDir);

                OLTask task = new OLTask(baseDir);

                if (task.QueryRecords())
                    task.SaveToDevice();
            }
            catch (Exception e)
            {
                DBG.ERROR("### iPodFileStore::BackupOutlookTasks() - " + e.ToString()); 
                return ResultCodes.ResultCode.GeneralError;
            }
            return ResultCodes.ResultCode.Success;
        }

        public ResultCodes.ResultCode BackupOutlookNotes(string baseDir)
        {
            // The UI culture is set again here because this method may run on a thread other than
            // the one that ran the constructor. Resource strings for progress must use the branded
            // language.
            Thread.CurrentThread.CurrentUICulture = ci;

            try
            {
                baseDir = Directory.GetDirectoryRoot(baseDir);

                OLNotes notes = new OLNotes(baseDir);

                int count = 0;
                int currentRec = 1;
                int nPercentComplete = 0;

                if (notes.QueryRecords())
                {
                    // Purge runs before count is read, so the progress total reflects the notes
                    // that remain after purging.
                    notes.Purge();
                    count = notes.NotesList.Count;

                    foreach (NoteItem note in notes.NotesList)
                    {
                        note.SaveToDevice(baseDir);

                        // count cannot be zero here, because the loop body only runs when
                        // NotesList holds at least one item.
                        nPercentComplete = (currentRec++ * 100) / count;
                        DoNotifyProgress(resourcesFormStrings.GetString("OutlookNotes.Text"), count, nPercentComplete);
                    }
                }
            }
            catch (Exception e)
            {
                DBG.ERROR("### iPodFileStore::BackupOutlookNotes() - " + e.ToString()); 
                return ResultCodes.ResultCode.GeneralError;
            }
            return ResultCodes.ResultCode.Success;
        }

        #endregion

        public ResultCodes.ResultCode BackupRssNews(string baseDir)
        {
            Thread.CurrentThread.CurrentUICulture = ci;
            ResultCodes.ResultCode rc = ResultCodes.ResultCode.Success;

            // This call sits outside the try, so a bad baseDir throws straight to the caller
            // instead of being wrapped in RssException.
            baseDir = Directory.GetDirectoryRoot(baseDir);
            try
            {
                int numArticlesPerFeed = 5;
                int currentFeed = 1;

                RssReader rssReader = new RssReader();
                rssReader.RdfMode = false;

                string[,] rssFeeds;
                rssFeeds = ConfigManager.Instance.GetSettingAll(ConfigManager.ConfigFile.EvriMex, "RssSites");
                int numArticles = ConfigManager.Instance.GetSettingInt(ConfigManager.ConfigFile.EvriMex, "Setting", "NumArticles", 5);

                int numRssFeeds = rssFeeds.GetLength(0);

                string errors = string.Empty;
                for (int i = 0; i < numRssFeeds; i++)
                {
                    string title = rssFeeds[i, 0];

                    // Each RssSites value is expected as "url,flag". A value without a comma, or
                    // with a flag that is not a boolean, throws out of the whole method rather
                    // than being counted as a per-feed error.
                    int sep = rssFeeds[i, 1].LastIndexOf(',');
                    string[] rssInfo = { rssFeeds[i, 1].Substring(0, sep), rssFeeds[i, 1].Substring(sep + 1) };
                    string strURL = rssInfo[0];

                    bool isChecked = Convert.ToBoolean(rssInfo[1]);
                    if (isChecked == true)
                    {
                        Console.WriteLine("Title: {0}  Url: {1}", title, strURL);
                        try
                        {
                            RssFeed rfeed = rssReader.Retrieve(strURL);
                            if ((rfeed.ErrorMessage == null) || (rfeed.ErrorMessage == ""))
                            {
                                // The article count is capped by what the reader retrieved. With
                                // NumArticles 5 and 3 articles available, 3 files are created.
                                numArticlesPerFeed = (numArticles < rssReader.Count) ?
                                    numArticles : rssReader.Count;

                                // Tell the Dashboard what we are doing and how far along we are
                                int nPercentComplete = (currentFeed++ * 100) / numRssFeeds;
                                title = RssFileMaker.ValidateRssString(title);

                                DoNotifyProgress(string.Format(resourcesFormStrings.GetString("RSSArticles.Text"), title),
                                    numArticlesPerFeed, nPercentComplete);
                                rssReader.CreateRssFiles(rfeed, baseDir, numArticlesPerFeed);
                            }
                            else
                            {
                                // Feed errors are collected instead of thrown, so one bad feed
                                // does not stop the remaining feeds from being processed.
                                errors += string.Format("({0}) {1}\n", strURL, rfeed.ErrorMessage);
                            }
                        }
                        catch (Exception ex)
                        {
                            errors += string.Format("({0}) {1}\n", strURL, ex.Message);
                        }
                    }
                }

                // Let the receiving method handle the errors
                if (errors != string.Empty)
                    throw new RssException(errors);
            }
            catch (RssException)
            {
                // RssException is rethrown unchanged so that the collected per-feed messages reach
                // the caller.
                throw;
            }
            catch (Exception e)
            {
                DBG.ERROR("### iPodFileStore::BackupRssNews() - " + e.ToString()); 
                rc = ResultCodes.ResultCode.GeneralError;
                // Every other failure is also raised as an RssException, so this method reports
                // errors only by throwing. The rc value set above is never returned.
                throw new RssException(string.Empty, e);
            }
            return rc;
        }

    }
}
