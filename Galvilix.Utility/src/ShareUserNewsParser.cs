/*
 * Reads one share user news message in XML into a ShareUserNews item. The children of every params
 * element are matched by their name attribute to nine properties, and each value is trimmed.
 * Unknown names are skipped and repeats keep the last value. Omitted properties keep the item's
 * defaults, and FeedId is never set here, so it stays -1.
 */
using System;
using System.Xml;

namespace Galvilix.Utility
{
    public class ShareUserNewsParser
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
        public ShareUserNewsParser(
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
        public ShareUserNews ParseUserNews()
        {
            ShareUserNews feedsResponse = null;

            // Null or empty XML returns null before any parsing.
            if (FeedXML != null && FeedXML.Length > 0)
            {
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // Clearing the resolver stops external DTDs and entities from being fetched
                    // during LoadXml.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.LoadXml(FeedXML);

                    // Finds params elements anywhere in the document; the children of each one
                    // feed the same item.
                    XmlNodeList rootNodeList = xmlDoc.GetElementsByTagName("params");

                    //Gets the feeds
                    feedsResponse = new ShareUserNews();

                    foreach (XmlNode node in rootNodeList)
                    {
                        XmlNodeList childNodes = node.ChildNodes;

                        foreach (XmlNode childNode in childNodes)
                        {
                            // A child element lacking a name attribute throws here, and the catch
                            // then ends the whole parse.
                            switch (childNode.Attributes["name"].Value)
                            {
                                case "share_owner":
                                    feedsResponse.ShareOwner = childNode.InnerText.Trim();
                                    break;
                                case "owner_email":
                                    // OwnerEmail is filled here, but ShareUserNews leaves it out
                                    // of both Equals and GetHashCode.
                                    feedsResponse.OwnerEmail = childNode.InnerText.Trim();
                                    break;
                                case "share_name":
                                    feedsResponse.ShareName = childNode.InnerText.Trim();
                                    break;
                                case "user_name":
                                    feedsResponse.UserName = childNode.InnerText.Trim();
                                    break;
                                case "event_code":
                                    // event_code must be an integer, or the parse stops with a
                                    // partly filled item; the timestamp below instead falls back
                                    // to 0.
                                    feedsResponse.EventCode = (int)Convert.ToInt32(childNode.InnerText.Trim());
                                    break;
                                case "event_data":
                                    feedsResponse.EventData = childNode.InnerText.Trim();
                                    break;
                                case "news_text":
                                    feedsResponse.NewsText = childNode.InnerText.Trim();
                                    break;
                                case "timestamp":
                                    long timestamp = 0;
                                    Int64.TryParse(childNode.InnerText.Trim(), out timestamp);
                                    feedsResponse.TimeStamp = timestamp;
                                    break;
                                case "pic_url":
                                    feedsResponse.PicURL = childNode.InnerText.Trim();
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
            // Null if the XML did not load; otherwise the item, even when a later step threw.
            return feedsResponse;
        }
    }
}
