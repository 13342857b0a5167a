/*
 * Loads file-extension filters for each rule from UserFileTypeOptions.xml, using the copy in the
 * app data folder when it exists and otherwise the one in the install directory's config folder.
 * The single Instance holds a table that maps each rule id to a table of lowercase extensions
 * without the dot, each pointing to an ExtType. The query methods reload that table lazily
 * whenever it is empty. ExtType is a read-only record holding a display name, an extension and an
 * enabled flag. HasFileTypeFilter reads the XML file directly instead of using the cached table.
 */
using System;
using System.Collections;
using System.IO;
using XMLSettings;
using System.Management;

namespace Galvilix.Utility
{
	/// <summary>
	/// Summary description for ExtType.
	/// </summary>
	public sealed class ExtType
	{
		public ExtType( string name, string ext, bool enable )
		{
			mName = name;
			mExtension = ext;
			mEnable = enable;
		}

		public string Name
		{
			get { return mName; }
		}
		public string Extension
		{
			get { return mExtension; }
		}
		/// <summary>
		/// Turns the bare extension into a wildcard pattern: "jpg" becomes "*.jpg".
		/// </summary>
		public string Extension2
		{
			get { return "*." + mExtension; }
		}
		public bool Enable
		{
			get { return mEnable; }
		}

		private string		mName;
		private string		mExtension;
		private bool		mEnable;
	}

	/// <summary>
	/// Summary description for UserRuleDefine.
	/// </summary>
	public sealed class UserRuleDefine
	{
		public static readonly UserRuleDefine Instance = new UserRuleDefine();

		private UserRuleDefine()
		{
			string localUserFilePath = ConfigManager.Instance.AppDataPath( mUserFile );
			string defaultUserFilePath = System.IO.Path.Combine( ConfigManager.Instance.InstallDir, "config" );
			if( !File.Exists( localUserFilePath ) )
			{
				localUserFilePath = string.Format(@"{0}\{1}", defaultUserFilePath, mUserFile);
			}
			// The table must exist before LoadFileTypeFilter runs, because that method clears and
			// fills it. At this point mUserFilePath is still null, so the load resolves the path
			// itself.
			mHtUserRuleOptions = new Hashtable();
			LoadFileTypeFilter();
		}

        public string UserExtOptionFile()
        {
            return mUserFilePath;
        }

        /// <summary>
        /// The rule id is looked up case-sensitively and the extension is lowercased. For example,
        /// "C:\a\b.JPG" gives ".jpg", which becomes "jpg". Files with no extension, unknown rules
        /// and unlisted extensions all return false.
        /// </summary>
        public bool IsExtensionSelected(string sRuleId, string path)
		{
			bool bChecked = false;

			if (mHtUserRuleOptions.Count == 0) 
			{
				LoadFileTypeFilter();
			}

			if( mHtUserRuleOptions.ContainsKey( sRuleId ) )
			{
				Hashtable ht = (Hashtable)mHtUserRuleOptions[sRuleId];
				string ext = Path.GetExtension(path).ToLower();
				// remove the '.'
				if( !string.IsNullOrEmpty( ext ) )
				{
					ext = ext.Substring(1);
					// find the extension.
					if (ht.Contains(ext) )
					{
						ExtType et = (ExtType)ht[ext];
						DBG.VERBOSE( string.Format("User's rule {0}: {1}", sRuleId, path) );
						bChecked = et.Enable;
					}
				}
			}

			return bChecked;
		}

		/// <summary>
		/// Returns the cached inner table itself, so changes made by the caller show up in later
		/// queries. Unlike the other query methods, it does not trigger a lazy load and returns
		/// null for an unknown rule.
		/// </summary>
		public Hashtable GetExtensions( string sRuleId )
		{
			if( mHtUserRuleOptions.ContainsKey( sRuleId ) )
			{
				return (Hashtable)mHtUserRuleOptions[sRuleId];
			}
			return null;
		}

        /// <summary>
        /// With bChecked set, only enabled extensions are returned; otherwise all are. The patterns
        /// come out in Hashtable order, and an unknown rule gives an empty array.
        /// </summary>
        public string[] GetFileTypeExtensions(string sRuleId, bool bChecked)
		{
			if (mHtUserRuleOptions.Count == 0) 
			{
				LoadFileTypeFilter();
			}
			ArrayList al = new ArrayList();
			if( mHtUserRuleOptions.ContainsKey( sRuleId ) )
			{
				Hashtable ht = (Hashtable)mHtUserRuleOptions[sRuleId];

				IDictionaryEnumerator en = ht.GetEnumerator();
				while( en.MoveNext() )
				{
					ExtType et = (ExtType) en.Value;
					if( bChecked )
					{
						if( et.Enable )
						{
							al.Add( et.Extension2 );
						}
					}
					else
					{
						al.Add( et.Extension2 );
					}
				}
			}
			return (string[])al.ToArray( typeof(string) );
		}

		/// <summary>
		/// Matches section names case-insensitively, whereas the cached lookups are case-sensitive.
		/// As a side effect, it may switch mUserFilePath to the install-directory copy.
		/// </summary>
		public bool HasFileTypeFilter( string sRuleId )
		{
			bool ret = false;
			if (!File.Exists(mUserFilePath)) 
			{
				string defaultUserFilePath = System.IO.Path.Combine( ConfigManager.Instance.InstallDir, "config" );
				mUserFilePath = string.Format(@"{0}\{1}", defaultUserFilePath, mUserFile);
			}
			if( File.Exists( mUserFilePath ) )
			{
                Settings st = new Settings("User's Rule options", mUserFilePath);
				string[] ruleIds = st.GetSectionNames();
				foreach( string id in ruleIds )
				{
					if( string.Compare( sRuleId, id, true, System.Globalization.CultureInfo.InvariantCulture ) == 0 )
					{
						ret = true;
						break;
					}
				}
			}
			return ret;
		}

		public void LoadFileTypeFilter()
		{
			try
			{
				if (mUserFilePath == null)
				{
					DBG.INFO("mUserFilePath is empty  " + mUserFilePath);
					mUserFilePath = ConfigManager.Instance.AppDataPath( mUserFile );
				}
				if (!File.Exists(mUserFilePath))
				{
					string defaultUserFilePath = System.IO.Path.Combine( ConfigManager.Instance.InstallDir, "config" );
					mUserFilePath = string.Format(@"{0}\{1}", defaultUserFilePath, mUserFile);
				}
                if (File.Exists(mUserFilePath))
                {
                    // The table is cleared only once a file has been found, so a missing file
                    // leaves earlier contents in place.
                    Settings st = new Settings("User's Rule options", mUserFilePath);
                    string[] ruleIds = st.GetSectionNames();
				
                    mHtUserRuleOptions.Clear();

                    foreach (string id in ruleIds)
                    {
                        string[,] sa = st.GetSettingAll(id);
                        if (sa.GetLength(0) > 0)
                        {
                            Hashtable htEntries = new Hashtable();
                            for (int index = 0; index < sa.GetLength(0); index++)
                            {
                                string[] sa1 = sa[index, 1].Split(',');
                                // Each value has the form "<pattern>,<bool>". The first two
                                // characters of the pattern are dropped, so "*.JPG,True" gives
                                // extension "jpg", enabled. A value that cannot be parsed throws,
                                // the catch below stops the load, and the table is left partly
                                // filled.
                                string strExt = sa1[0].Substring(2).ToLower();
                                // If an extension appears twice in a rule, the first entry wins.
                                if (!htEntries.ContainsKey(strExt))
                                {
                                    ExtType et = new ExtType(sa[index, 0], strExt, Convert.ToBoolean(sa1[1]));
                                    htEntries[strExt] = et;
                                }
                            }
                            if (!mHtUserRuleOptions.ContainsKey(id))
                            {
                                mHtUserRuleOptions[id] = htEntries;
                            }
                        }
                    }
				}
			}
			catch( System.Exception e )
			{
				DBG.ERROR( e.ToString() );
			}
        }

        /// <summary>
        /// Uses exact, case-sensitive string equality. A null list throws.
        /// </summary>
        public static bool IsCurrentList(string[] list, string ext)
        {
            bool result = false;
            foreach (string str in list)
            {
                if (str == ext)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

		private string		mUserFilePath;
		/// <summary>
		/// The same file name is looked for in both the app data and the install config locations.
		/// </summary>
		private string		mUserFile = "UserFileTypeOptions.xml";
		
		private Hashtable	mHtUserRuleOptions;
	}
}
