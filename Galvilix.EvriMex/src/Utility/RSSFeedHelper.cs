/*
 * Finds the first feed item whose URL-decoded enclosure file name exactly equals fileName
 * (case-sensitive), or returns null when none matches.
 */
using System;

namespace Galvilix.EvriMex.Utility
{
    public class RSSFeedHelper
    {
        public static RssItem GetRSSItem(RssFeed rssFeed, string fileName)
        {
            foreach (RssItem item in rssFeed.Items)
            {
                if (System.Web.HttpUtility.UrlDecode(System.IO.Path.GetFileName(item.Enclosure.Url)).Equals(fileName))
                    return item;
            }
            return null;
        }
    }
}
