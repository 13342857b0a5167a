/*
 * Reads a share content status message in XML into one ShareContentStatus. The children of every
 * params element are matched by their name attribute to owner, share name, feed text and
 * timestamp, each trimmed. Unknown names are ignored and repeats keep the last value. Omitted
 * strings stay null and an omitted timestamp stays 0.
 */
using System;
using System.Xml;

namespace Galvilix.Utility
{
    public class ShareContentStatusParser
    {
        private string mFeedXML;
        public string FeedXML
        {
            get { return mFeedXML; }
            set { mFeedXML = value; }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public ShareContentStatusParser(
            string feedXML)
        {
            FeedXML = feedXML;
        }

        /// <summary>
        /// Parses the Xml and returns the
        /// object containing the 
        /// feeds data.
        /// </summary>
        /// <returns></returns>
        public ShareContentStatus ParseContentStatus()
        {
            ShareContentStatus feedsResponse = null;

            // Null or empty XML returns null.
            if (FeedXML != null && FeedXML.Length > 0)
            {
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // External DTDs and entities are not resolved while loading.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.LoadXml(FeedXML);

                    // params elements are found at any depth.
                    XmlNodeList rootNodeList = xmlDoc.GetElementsByTagName("params");

                    //Gets the feeds
                    feedsResponse = new ShareContentStatus();

                    foreach (XmlNode node in rootNodeList)
                    {
                        XmlNodeList childNodes = node.ChildNodes;

                        foreach (XmlNode childNode in childNodes)
                        {
                            // A child element with no name attribute throws here, and the parse
                            // ends in the catch.
                            switch (childNode.Attributes["name"].Value)
                            {
                                case "share_owner":
                                    feedsResponse.ShareOwner = childNode.InnerText.Trim();
                                    break;
                                case "share_name":
                                    feedsResponse.ShareName = childNode.InnerText.Trim();
                                    break;
                                case "rss_feed":
                                    feedsResponse.RssFeed = childNode.InnerText.Trim();
                                    break;
                                case "timestamp":
                                    long timestamp = 0;
                                    // A missing or non-numeric timestamp leaves TimeStamp at 0
                                    // instead of failing.
                                    Int64.TryParse(childNode.InnerText.Trim(), out timestamp);
                                    feedsResponse.TimeStamp = timestamp;
                                    break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    DBG.ERROR("Share Feed Error: " + e.ToString());
                }
            }
            // Null if loading failed; otherwise the item, possibly only partly filled if a later
            // step threw.
            return feedsResponse;
        }
    }
}
