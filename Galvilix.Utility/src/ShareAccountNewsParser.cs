/*
 * Turns an account news message in XML into one ShareAccountNews item. Every params element is
 * scanned, and each child's name attribute picks the property that receives its trimmed text.
 * Unknown names are skipped, and a name seen twice keeps its last value. Properties the message
 * omits keep the item's defaults, such as FeedId -1.
 */
using System;
using System.Xml;

namespace Galvilix.Utility
{
    public class ShareAccountNewsParser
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
        public ShareAccountNewsParser(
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
        public ShareAccountNews ParseAccountNews()
        {
            ShareAccountNews feedsResponse = null;

            // Null or empty XML returns null without any parsing.
            if (FeedXML != null && FeedXML.Length > 0)
            {
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // With no resolver, external DTDs and entities named by the message are not
                    // fetched.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.LoadXml(FeedXML);

                    // Matches params elements at any depth, and all of them fill the same item.
                    XmlNodeList rootNodeList = xmlDoc.GetElementsByTagName("params");

                    //Gets the feeds
                    feedsResponse = new ShareAccountNews();

                    foreach (XmlNode node in rootNodeList)
                    {
                        XmlNodeList childNodes = node.ChildNodes;

                        foreach (XmlNode childNode in childNodes)
                        {
                            // A child element without a name attribute makes this line throw,
                            // which ends the whole parse through the catch below.
                            switch (childNode.Attributes["name"].Value)
                            {
                                case "user_name":
                                    feedsResponse.UserName = childNode.InnerText.Trim();
                                    break;
                                case "event_code":
                                    // A non-numeric event_code throws here, while a bad timestamp
                                    // below simply becomes 0.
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
                                case "first_name":
                                    feedsResponse.FirstName = childNode.InnerText.Trim();
                                    break;
                                case "last_name":
                                    feedsResponse.LastName = childNode.InnerText.Trim();
                                    break;
                                case "plan_name":
                                    feedsResponse.PlanName = childNode.InnerText.Trim();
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
            // Returns null when the XML itself fails to load. When a later step throws, it returns
            // a partly filled item, because the item already exists by then.
            return feedsResponse;
        }
    }
}
