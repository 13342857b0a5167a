/*
 * Keeps a set of ShareUserNews items in memory and persists it as an XML file in the app data
 * folder. UserNewsList holds the items in an ArrayList and exposes them as an array so
 * XmlSerializer can round-trip them. UserNewsXmlDB pairs one list with the file path. Load is
 * meant to come first, to pull in the saved items or create an empty file. After that, every Save
 * or Remove that actually changes the list rewrites the file in full, except after a failed Load.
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
     * 共享用户列表信息
     */ 
    [Serializable, XmlRoot("UserNewsList")]
    public class UserNewsList
    {
        /// <summary>
        /// Only AddItem and the array setter add to this list, so it holds nothing but
        /// ShareUserNews objects.
        /// </summary>
        private ArrayList mUserNewsList=null;

        public UserNewsList()
        {
            mUserNewsList = new ArrayList();
        }
        
        [XmlElement("ShareUserNews")]
        public ShareUserNews[] ShareUserNews
        {
            get
            {
                // Builds a new array each call; edits to it never reach the stored list. An empty
                // list gives a zero-length array.
                ShareUserNews[] shareChildren = new ShareUserNews[mUserNewsList.Count];
                mUserNewsList.CopyTo(shareChildren);
                return shareChildren;
            }
            set
            {
                // Null is ignored, keeping the existing items instead of emptying the list.
                if (value == null)
                {
                    return;
                }
                ShareUserNews[] userNews = (ShareUserNews[])value;
                // Existing items are cleared first, so the list ends up holding exactly the given
                // array.
                mUserNewsList.Clear();
                foreach (ShareUserNews child in userNews)
                {
                    mUserNewsList.Add(child);
                }
            }
        }

        public bool Exist(ShareUserNews userNews)
        {
            // Uses Equals through ArrayList.Contains, so duplicate detection depends on how
            // ShareUserNews defines equality.
            return mUserNewsList.Contains(userNews);
        }

        public int AddItem(ShareUserNews userNews)
        {
            return mUserNewsList.Add(userNews);
        }

        public void RemoveItem(ShareUserNews userNews)
        {
            mUserNewsList.Remove(userNews);
        }
    }

    public class UserNewsXmlDB
    {
        public UserNewsList XmppUserNewsList = new UserNewsList();
        /// <summary>
        /// True after Load throws; Save and Remove then skip writing, which keeps an unreadable
        /// file from being overwritten.
        /// </summary>
        private bool mLoadFailed = false;
        private string mFileName = string.Empty;        
        
        public UserNewsXmlDB()
        {
            mFileName = ConfigManager.Instance.AppDataPath("UserNewsConf.xml");
        }

        public void Remove(ShareUserNews userNews)
        {
            if (XmppUserNewsList.Exist(userNews))
            {
                XmppUserNewsList.RemoveItem(userNews);
                if (mLoadFailed) return;

                XmlSerializer xs = null;
                FileStream fs = null;
                try
                {
                    xs = new XmlSerializer(typeof(UserNewsList));
                    // Create truncates any existing file, so the full remaining list is
                    // serialized.
                    fs = new FileStream(this.mFileName, FileMode.Create);
                    xs.Serialize(fs, XmppUserNewsList);
                }
                catch (Exception e)
                {
                    // Only logged; the in-memory list keeps the removal even if the file could not
                    // be updated.
                    DBG.INFO("Unable to save objects: " + e.Message);
                }
                finally
                {
                    if (fs != null) fs.Close();
                }
            }
        }

        public void Save(ShareUserNews userNews)
        {
            // An item already present is neither added again nor written.
            if (XmppUserNewsList.Exist(userNews))
                return;

            XmppUserNewsList.AddItem(userNews);
            if (mLoadFailed) return;

            XmlSerializer xs = null;
            FileStream fs = null;
            try
            {
                xs = new XmlSerializer(typeof(UserNewsList));
                // Writes every item in memory, replacing the previous file contents.
                fs = new FileStream(this.mFileName, FileMode.Create);
                xs.Serialize(fs, XmppUserNewsList);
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
        /// Without a prior Load, the first Save or Remove writes only what was added since
        /// construction, discarding the stored items.
        /// </summary>
        public void Load()
        {            
            XmlSerializer xs = null;
            FileStream fs = null;

            try
            {
                if (File.Exists(mFileName))
                {
                    xs = new XmlSerializer(typeof(UserNewsList));
                    fs = new FileStream(this.mFileName, FileMode.OpenOrCreate);
                    // Replaces the list object, so items added before Load are lost; a throw here
                    // keeps the old list and sets mLoadFailed.
                    XmppUserNewsList = (UserNewsList)xs.Deserialize(fs);
                    mLoadFailed = false;
                }
                else
                {
                    // When the file is missing, an empty UserNewsList document is written so the
                    // next Load succeeds. mLoadFailed is not reset here.
                    fs = new FileStream(this.mFileName, FileMode.OpenOrCreate);
                    string newFile = "<?xml version=\"1.0\"?>"
                        + "\r\n" +
                        "<UserNewsList xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
                        + "\r\n" +
                        "</UserNewsList>";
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
