/*
 * Turns share feed XML into ShareFeed objects. The constructor stores the text, and each parse
 * method loads it again with external resolution off, then maps each element's name attribute to a
 * ShareFeed property. ParseSingleShareFeed gathers every param element in the document into one
 * feed, while ParseShareFeeds builds one feed per params element from its children. Errors are
 * logged through DBG and swallowed, so callers get null or a partial result instead of an
 * exception.
 */
using System;
using System.Windows.Forms;
using System.Xml;

using System.Collections; // for arraylist class

namespace Galvilix.Utility
{
    public class ShareFeedParser
    {
        // this class takes an XML document Share Feed and parses each node into a ShareFeed class object
        // returns a collection of ShareFeed classes
        private string mFeedXML;
        /// <summary>
        /// Each parse call reads the current value, so one parser can be reused by setting new
        /// text.
        /// </summary>
        public string FeedXML { set { mFeedXML = value; } get { return mFeedXML; } }

        public ShareFeedParser(string feedXML)
        {
            FeedXML = feedXML;
        }

        /// <summary>
        /// Returns null when the text is null or empty, has no param element, or fails to load; a
        /// failure after the feed is created returns it with only the fields set so far.
        /// </summary>
        public ShareFeed ParseSingleShareFeed()
        {
            ShareFeed broadcastFeed = null;

            if (!String.IsNullOrEmpty(FeedXML))
            {
                try
                {
                    XmlDocument xmldoc = new XmlDocument();
                    // A null resolver keeps the loader from fetching external DTDs or entities.
                    xmldoc.XmlResolver = null;

                    xmldoc.LoadXml(FeedXML); //load the XML document

                    // The search covers the whole tree, so param elements under different parents
                    // all go into this one feed, and a later duplicate name overwrites an earlier
                    // value.
                    XmlNodeList xmlNodeList = xmldoc.GetElementsByTagName("param");

                    if (xmlNodeList.Count > 0)
                    {
                        broadcastFeed = new ShareFeed();

                        foreach (XmlNode xmlNode in xmlNodeList)
                        {
                            // A param with no name attribute makes the indexer return null, and
                            // reading Value then throws, ending the parse at that element.
                            switch (xmlNode.Attributes["name"].Value)
                            {
                                case "share_owner":
                                    broadcastFeed.ShareOwner = xmlNode.InnerText.Trim();
                                    break;

                                case "share_name":
                                    broadcastFeed.ShareName = xmlNode.InnerText.Trim();
                                    break;

                                case "user_name":
                                    broadcastFeed.FeedUser = xmlNode.InnerText.Trim();
                                    break;

                                case "event_code":
                                    // Non-numeric or empty text such as "abc" or "" throws here
                                    // and stops the parse, unlike the timestamp case.
                                    broadcastFeed.EventCode = Convert.ToInt32(xmlNode.InnerText.Trim());
                                    break;

                                case "event_data":
                                    broadcastFeed.EventData = xmlNode.InnerText.Trim();
                                    break;

                                case "target":
                                    broadcastFeed.Target = xmlNode.InnerText.Trim();
                                    break;

                                case "news_text":
                                    broadcastFeed.NewsText = xmlNode.InnerText.Trim();
                                    break;

                                case "link":
                                    broadcastFeed.TargetLink = xmlNode.InnerText.Trim();
                                    break;

                                case "thumb_url":
                                    broadcastFeed.ThumbUrl = xmlNode.InnerText.Trim();
                                    break;

                                case "timestamp":
                                    // TryParse leaves 0 on failure, so "12a" or an empty value
                                    // stores a TimeStamp of 0 and parsing goes on.
                                    long timestamp = 0;
                                    Int64.TryParse(xmlNode.InnerText.Trim(), out timestamp);
                                    broadcastFeed.TimeStamp = timestamp;
                                    break;

                                // Unrecognised names are skipped, so extra params do not stop the
                                // parse.
                                default:
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged and swallowed; the caller sees only the returned
                    // value.
                    DBG.ERROR("Share Feed Error: " + ex.ToString());
                }
            }

            return broadcastFeed;
        }

        /// <summary>
        /// Returns an ArrayList of ShareFeed, which is empty for null or empty text or when there
        /// is no params element; after a failure, feeds already added stay and the one being built
        /// is dropped.
        /// </summary>
        public ArrayList ParseShareFeeds()
        {
            ArrayList broadcastFeedCollection = new ArrayList();

            if (!String.IsNullOrEmpty(FeedXML))
            {
                try
                {
                    XmlDocument xmldoc = new XmlDocument();
                    xmldoc.XmlResolver = null;

                    xmldoc.LoadXml(FeedXML); //load the XML document

                    // Each params element yields one feed even if it has no children, which gives
                    // a ShareFeed with default fields.
                    XmlNodeList xmlNodeList = xmldoc.GetElementsByTagName("params");


                    foreach (XmlNode xmlNode in xmlNodeList)
                    {
                        // Comment or text children have null Attributes, so reaching one throws in
                        // the switch below and stops all later feeds.
                        XmlNodeList xmlNodeListChild = xmlNode.ChildNodes;

                        ShareFeed broadcastFeed = new ShareFeed();

                        foreach (XmlNode xmlNodeChild in xmlNodeListChild)
                        {
                            switch (xmlNodeChild.Attributes["name"].Value)
                            {
                                case "share_owner":
                                    broadcastFeed.ShareOwner = xmlNodeChild.InnerText.Trim();
                                    break;

                                case "share_name":
                                    broadcastFeed.ShareName = xmlNodeChild.InnerText.Trim();
                                    break;

                                case "user_name":
                                    broadcastFeed.FeedUser = xmlNodeChild.InnerText.Trim();
                                    break;

                                case "event_code":
                                    // A non-integer event_code here aborts this feed and every
                                    // params element after it.
                                    broadcastFeed.EventCode = Convert.ToInt32(xmlNodeChild.InnerText.Trim());
                                    break;

                                case "event_data":
                                    broadcastFeed.EventData = xmlNodeChild.InnerText.Trim();
                                    break;

                                case "target":
                                    broadcastFeed.Target = xmlNodeChild.InnerText.Trim();
                                    break;

                                case "news_text":
                                    broadcastFeed.NewsText = xmlNodeChild.InnerText.Trim();
                                    break;

                                case "link":
                                    broadcastFeed.TargetLink = xmlNodeChild.InnerText.Trim();
                                    break;

                                case "thumb_url":
                                    broadcastFeed.ThumbUrl = xmlNodeChild.InnerText.Trim();
                                    break;

                                case "timestamp":
                                    long timestamp = 0;
                                    Int64.TryParse(xmlNodeChild.InnerText.Trim(), out timestamp);
                                    broadcastFeed.TimeStamp = timestamp;
                                    break;

                                default:
                                    break;
                            }
                        }

                        // A feed is added only after all its children are read, so one that fails
                        // midway never appears.
                        broadcastFeedCollection.Add(broadcastFeed);
                    }
                }
                catch (Exception ex)
                {
                    DBG.ERROR("Share Feed Error: " + ex.ToString());
                }
            }

            return broadcastFeedCollection;
        }
    }
}
