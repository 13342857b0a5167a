/*
 * Holds the last processed timestamps for account activity changes and news polling, and persists
 * them as XML in an app-data file whose path is fixed at construction. Each setter changes one
 * value and rewrites the whole file at once. Load replaces the whole object from that file, or
 * writes the current values when the file is absent. Save and Load failures are logged at info
 * level and swallowed, leaving the in-memory values as they were.
 */
#region Using Directives

using System;
using System.IO;
using System.Xml.Serialization;

#endregion

namespace Galvilix.Utility
{
	public class LastProcessedAccountActivitiesXmlDB
	{

		#region Public
			/// <summary>
			/// Load assigns a new object here, so a reference a caller took to the previous object
			/// no longer reflects the stored values.
			/// </summary>
			public LastProcessedAccountActivities AccountActivities = new LastProcessedAccountActivities();
		#endregion

		#region privates
			private string mFileName = string.Empty;
		#endregion

		public LastProcessedAccountActivitiesXmlDB()
		{
			mFileName = ConfigManager.Instance.AppDataPath("AccountActivitiesConf.xml");
		}

		public void InitializeToCurrentTimeStamp()
		{
			// Initialize to current time notification timestamp
			DateTime _unixRef = new DateTime(1970,1,1);
			// The difference in ticks from 1970-01-01 to the current UTC time gives Unix time; the
			// cast drops fractions, e.g. 1.9 s becomes 1.
			TimeSpan _currentSpan = new TimeSpan(DateTime.UtcNow.Ticks - _unixRef.Ticks);
			long _now = (long)_currentSpan.TotalSeconds;

			this.AccountActivities.NameChangeTimeStamp = _now;
			this.AccountActivities.EmailAddedTimeStamp = _now;
			this.AccountActivities.EmailRemovedTimeStamp = _now;
			this.AccountActivities.EmptyEmailTimeStamp = _now;
			this.AccountActivities.AvatarChangedTimeStamp = _now;
			this.AccountActivities.AccountNewsRssPollingTimeStamp = _now;
			this.AccountActivities.UserNewsRssPollingTimeStamp = _now;
			this.AccountActivities.ShareNewsRssPollingTimeStamp = _now;

			Save();
		}

		/// <summary>
		/// Writes the current values unchanged; on a fresh instance these are the defaults of a new
		/// LastProcessedAccountActivities.
		/// </summary>
		public void Initialize()
		{
			Save();
		}

		public void NameChangeTimeStamp_Save(long newTimeStamp)
		{
			AccountActivities.NameChangeTimeStamp = newTimeStamp;
			Save();
		}

		public void EmailAddedTimeStamp_Save(long newTimeStamp)
		{
			AccountActivities.EmailAddedTimeStamp = newTimeStamp;
			Save();
		}

		public void EmailRemovedTimeStamp_Save(long newTimeStamp)
		{
			AccountActivities.EmailRemovedTimeStamp = newTimeStamp;
			Save();
		}

		public void EmptyEmailTimeStamp_Save(long newTimeStamp)
		{
			AccountActivities.EmptyEmailTimeStamp = newTimeStamp;
			Save();
		}

		public void AvatorChangedTimeStamp_Save(long newTimeStamp)
		{
			AccountActivities.AvatarChangedTimeStamp = newTimeStamp;
			Save();
		}

		public void AccountNewsRssPollingTimeStamp_Save(long newTimeStamp)
		{
			AccountActivities.AccountNewsRssPollingTimeStamp = newTimeStamp;
			Save();
		}

		public void UserNewsRssPollingTimeStamp_Save(long newTimeStamp)
		{
			AccountActivities.UserNewsRssPollingTimeStamp = newTimeStamp;
			Save();
		}

		public void ShareNewsRssPollingTimeStamp_Save(long newTimeStamp)
		{
			AccountActivities.ShareNewsRssPollingTimeStamp = newTimeStamp;
			Save();
		}

		private void Save()
		{
			XmlSerializer _xs = null;
			FileStream _fs = null;

			try 
			{			
				_xs = new XmlSerializer(typeof(LastProcessedAccountActivities));
				// FileMode.Create truncates an existing file, so a shorter XML document leaves no
				// trailing bytes from the old one.
				_fs = new FileStream(this.mFileName, FileMode.Create);
				_xs.Serialize(_fs, AccountActivities);
			}
			catch (Exception ex) 
			{
				DBG.INFO("LastProcessedAccountActivitiesXmlDB::Save() - Unable to save objects: " + ex.Message);
			}
			finally 
			{				
				if (_fs != null)
					_fs.Close();
			}
		}

		public void Load()
		{			
			XmlSerializer _xs	= null;
			FileStream _fs	= null;

			try 
			{			
				// When the file is missing, the default values are written so the next Load finds
				// a file.
				if (System.IO.File.Exists(this.mFileName))
				{
					_xs = new XmlSerializer(typeof(LastProcessedAccountActivities));
					_fs = new FileStream(this.mFileName, FileMode.OpenOrCreate);
					// If deserialization throws, the assignment never happens and
					// AccountActivities keeps its previous object.
					AccountActivities = (LastProcessedAccountActivities)_xs.Deserialize(_fs);
				}
				else
					Save();
			}
			catch(Exception ex)
			{
				DBG.INFO("LastProcessedAccountActivitiesXmlDB::Load() - Unable to load objects: " + ex.Message);
			}
			finally
			{
				if (_fs != null)
					_fs.Close();
			}
		}
	}
}
