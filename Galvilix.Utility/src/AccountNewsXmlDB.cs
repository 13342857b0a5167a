/*
 * Keeps a set of ShareAccountNews items in memory and mirrors it to an XML file in the app data
 * folder. AccountNewsList wraps an ArrayList and exposes it as an array property so XmlSerializer
 * can read and write it. AccountNewsXmlDB owns one such list plus the file name. Load is meant to
 * run first: it either replaces the list with the file's contents or creates an empty file. After
 * that, each Save or Remove that changes the list rewrites the whole file, unless the last Load
 * failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.Collections;
using Galvilix.Util;

namespace Galvilix.Utility
{
    /**
     * 推送列表信息
     */
    [Serializable, XmlRoot("AccountNewsList")]
    public class AccountNewsList
    {
        /// <summary>
        /// Items enter only through AddItem or the array setter, so every element is a
        /// ShareAccountNews and the getter's CopyTo cannot fail on type.
        /// </summary>
        private ArrayList mAccountNewsList = null;

        public AccountNewsList()
        {
            mAccountNewsList = new ArrayList();
        }

        [XmlElement("ShareAccountNews")]
        public ShareAccountNews[] ShareAccountNews
        {
            get
            {
                // Hands back a fresh copy, so changing the returned array does not touch the list;
                // three stored items yield a length-3 array.
                ShareAccountNews[] shareChildren = new ShareAccountNews[mAccountNewsList.Count];
                mAccountNewsList.CopyTo(shareChildren);
                return shareChildren;
            }
            set
            {
                // A null array leaves the current items in place rather than clearing them.
                if (value == null)
                {
                    return;
                }
                ShareAccountNews[] accountNews = (ShareAccountNews[])value;
                // Replaces rather than merges: old items are dropped before the new ones are
                // copied in.
                mAccountNewsList.Clear();
                foreach (ShareAccountNews child in accountNews)
                {
                    mAccountNewsList.Add(child);
                }
            }
        }

        public bool Exist(ShareAccountNews accountNews)
        {
            // Contains matches with Equals, so what counts as the same item is decided by
            // ShareAccountNews.
            return mAccountNewsList.Contains(accountNews);
        }

        public int AddItem(ShareAccountNews accountNews)
        {
            return mAccountNewsList.Add(accountNews);
        }

        public void RemoveItem(ShareAccountNews accountNews)
        {
            mAccountNewsList.Remove(accountNews);
        }
    }

    public class AccountNewsXmlDB
    {
        public AccountNewsList XmppAccountNewsList = new AccountNewsList();
        /// <summary>
        /// Set when Load throws; while true, Save and Remove change memory only, so a file that
        /// could not be read is never truncated.
        /// </summary>
        private bool mLoadFailed = false;
        private string mFileName = string.Empty;

        public AccountNewsXmlDB()
        {
            mFileName = ConfigManager.Instance.AppDataPath("AccountNewsConf.xml");
        }

        public void Remove(ShareAccountNews accountNews)
        {
            if (XmppAccountNewsList.Exist(accountNews))
            {
                XmppAccountNewsList.RemoveItem(accountNews);
                if (mLoadFailed) return;

                XmlSerializer xs = null;
                FileStream fs = null;
                try
                {
                    xs = new XmlSerializer(typeof(AccountNewsList));
                    // FileMode.Create truncates, so the whole current list is written, not just
                    // the removal.
                    fs = new FileStream(this.mFileName, FileMode.Create);
                    xs.Serialize(fs, XmppAccountNewsList);
                }
                catch (Exception e)
                {
                    // A failed write is only logged; the item stays removed in memory even though
                    // the file may still hold it.
                    DBG.INFO("Unable to save objects: " + e.Message);
                }
                finally
                {
                    if (fs != null) fs.Close();
                }
            }
        }

        public void Save(ShareAccountNews accountNews)
        {
            // A duplicate is ignored and nothing is written to the file.
            if (XmppAccountNewsList.Exist(accountNews))
                return;

            XmppAccountNewsList.AddItem(accountNews);
            if (mLoadFailed) return;

            XmlSerializer xs = null;
            FileStream fs = null;
            try
            {
                xs = new XmlSerializer(typeof(AccountNewsList));
                // The whole file is rewritten with every item now in memory.
                fs = new FileStream(this.mFileName, FileMode.Create);
                xs.Serialize(fs, XmppAccountNewsList);
            }
            catch (Exception e)
            {
                DBG.INFO("Unable to save objects: " + e.Message);
            }
            finally
            {
                if (fs != null) fs.Close();
            }
        }

        /// <summary>
        /// Should run before Save or Remove; otherwise their first write replaces an existing file
        /// with only the items added since construction.
        /// </summary>
        public void Load()
        {
            XmlSerializer xs = null;
            FileStream fs = null;

            try
            {
                if (File.Exists(mFileName))
                {
                    xs = new XmlSerializer(typeof(AccountNewsList));
                    fs = new FileStream(this.mFileName, FileMode.OpenOrCreate);
                    // Assigns a new list object, dropping any items added before Load; if
                    // deserializing throws, the old list is kept and mLoadFailed is set.
                    XmppAccountNewsList = (AccountNewsList)xs.Deserialize(fs);
                    mLoadFailed = false;
                }
                else
                {
                    // No file yet: write an empty root element so a later Load can deserialize it.
                    // This branch leaves mLoadFailed as it was.
                    fs = new FileStream(this.mFileName, FileMode.OpenOrCreate);
                    string newFile = "<?xml version=\"1.0\"?>"
                        + "\r\n" +
                        "<AccountNewsList xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
                        + "\r\n" +
                        "</AccountNewsList>";
                    byte[] buffer = Encoding.ASCII.GetBytes(newFile);
                    fs.Write(buffer, 0, buffer.Length);
                }
            }
            catch (Exception e)
            {
                DBG.INFO("Unable to load objects: " + e.Message);
                mLoadFailed = true;
            }
            finally
            {
                if (fs != null) fs.Close();
            }
        }
    }
}
