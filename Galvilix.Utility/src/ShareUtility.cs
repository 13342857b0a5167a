/*
 * Static helpers that split share URLs into user and share names, use a file's last write time to
 * record a publication date, clean up share display names and log the contents of a Hashtable.
 * SetPubDate stamps a downloaded file with its publication date so that a later IsFileExist call
 * with the same date reports the file as already present. The static helpers catch exceptions, log
 * them through DBG and never rethrow, returning an empty or false result where they have one.
 */
using System;
using System.Collections;
using System.IO;

namespace Galvilix.Utility
{
    /// <summary>
    /// Summary description for ShareUtility.
    /// </summary>
    public class ShareUtility
    {
        public ShareUtility()
        {
        }


        public static UserShareName GetUserShareName(string url)
        {
            UserShareName us;
            us = new UserShareName();

            String s = url;   
            try
            {
                if (s != null || s != String.Empty)
                {
                    if (s.StartsWith("http://"))
                    {
                        s = s.Remove(0, 7);
                    }
                    if (url.StartsWith("https://"))
                    {
                        s = s.Remove(0, 8);
                    }
                    // A trailing slash adds an empty last element, which changes the count and
                    // sends the URL to the empty-names branch.
                    String[] names = s.Split(new char[] { '/' });

                    if (url.Contains("rss") && names.Length == 4)
                    {
                        us.UserName = names[2];
                        us.ShareName = names[3];
                        
                    }
                    else
                    if (names.Length == 3)
                    {
                        us.UserName = names[1];
                        us.ShareName = names[2];
                    }
                    else
                    {
                        // Any other segment count yields empty names rather than null, so callers
                        // can test with String.IsNullOrEmpty.
                        us.UserName = String.Empty;
                        us.ShareName = String.Empty;
                    }
                }
            }
            catch ( Exception e )
            {
                // A null url ends up here through the exception from StartsWith and also yields
                // empty names.
                DBG.ERROR( "GetUserShareName - " + e.ToString() );
                us.UserName = String.Empty;
                us.ShareName = String.Empty;
            }
            return us;
        }

        /// <summary>
        /// Returns true only when the file exists and its LastWriteTime equals pubDate exactly.
        /// DateTime equality compares ticks and ignores Kind, so pubDate has to be in local time,
        /// matching what SetPubDate wrote.
        /// </summary>
        public static bool IsFileExist(string filePath, DateTime pubDate)
        {
            bool isExist = false;
            try
            {
                if (File.Exists(filePath))
                {
                    FileInfo finfo = new FileInfo(filePath);

                    if (finfo.LastWriteTime == pubDate)
                    {
                        isExist = true;
                        
                        DBG.VERBOSE( string.Format("File already exist: {0} {1}", filePath, pubDate.ToString() ) );
                    }
                }
            }
            catch (Exception e)
            {
                DBG.ERROR( "MeShareProvider::IsFileExist - " + e.ToString());
            }

            return isExist;
        }

        /// <summary>
        /// A missing file is silently skipped, so this must run after the file has been written.
        /// </summary>
        public static void SetPubDate(string filePath, DateTime pubDate)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.SetLastWriteTime(filePath, pubDate);
                }
            }
            catch (Exception e)
            {
                DBG.ERROR( "MeShareProvider::SetPubDate - " + e.ToString());
            }
        }

        /// <summary>
        /// Keeps the text before the first '(' and trims it. For example, " Photos (12) " becomes
        /// "Photos". Input that starts with '(' gives an empty first part and returns an empty
        /// string.
        /// </summary>
        public static string ParseShareName( string sharename )
        {
            string shareName = String.Empty;
            string[] com = null;

            try
            {
                if (!String.IsNullOrEmpty(sharename))
                {
                    com = (sharename.Trim()).Split( new char[] { '(' } );
                    if (!String.IsNullOrEmpty(com[0]))
                    {
                        shareName = com[0];
                        shareName = shareName.Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR("SubscribeProviderConfigPanel::ParseShareName()" + ex.ToString());
            }
            return shareName;
        }

        /// <summary>
        /// Keys are logged in the Hashtable's own enumeration order, which is unspecified. A null
        /// table throws inside the try and only the exception message is logged.
        /// </summary>
        public static void DumpHashTableData(Hashtable ht)
        {
            try
            {
                DBG.INFO("Dumping Hashtable data begin");
                object o;
                foreach (object key in ht.Keys)
                {
                    o = ht[key];
                    DBG.INFO(String.Format("Key: {0}, Value: {1}", key, o));
                }
                DBG.INFO("Dumping Hashtable data end");
            }
            catch (Exception ex)
            {
                DBG.INFO(ex.Message);
                return;
            }
        }

        /// <summary>
        /// Result type of GetUserShareName; both fields are empty strings when the URL did not
        /// match a known shape.
        /// </summary>
        public struct UserShareName
        {
            public string UserName;
            public string ShareName;
        }
    }
}
