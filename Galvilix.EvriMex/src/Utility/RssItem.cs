/*
 * Holds one feed entry as public string fields plus an enclosure record, and keeps entries in a
 * CollectionBase list with add, indexed read and bounds-checked removal; all three types are
 * serializable.
 */
using System;
using System.Collections;

namespace Galvilix.EvriMex.Utility
{
	/// <summary>
	/// Summary description for RssItem.
	/// </summary>
	[Serializable()] 
	public class RssItem
	{
        public string Title;
		public string Description;
		public string Link;
        public RssItemEnclosure Enclosure;
		public string Author;
		public string Comments;
		public string Pubdate;
		public string UpdloadDate;
        public string PreThumb;
        public string PathCode;
        public string PubdateUTC;
        public string Ratings;
        public string ThumbnailUrls;
        public string Tags;
        public string Guid;
        public string Xml;
        public string MediaContent;
        public string MediaUpdateTime;
        public string Uploader;
		/// <summary>
		/// The enclosure is created up front, so a new item never has a null Enclosure, though the
		/// public field can still be reassigned.
		/// </summary>
		public RssItem() { Enclosure = new RssItemEnclosure(); }
		public override string ToString() {return Description;}
 	}

    [Serializable()] 
    public class RssItemEnclosure
	{
		public string Url;
		public long Length;
		public string Type;
	}

	[Serializable()] 
    public class RssItems : CollectionBase
    {
        public RssItem this[int item] 
        {
			get{return getItem(item);}
        }

        public void Add(RssItem rssItem)
        {
            List.Add(rssItem);
        }

        public bool Remove(int index)
        {
            // An out-of-range index returns false instead of throwing; with Count 3, index 3 gives
            // false.
            if (index > Count - 1 || index < 0)
            {
                return false;
            }
            else
            {
                List.RemoveAt(index);
                return true;
            }
        }

        private RssItem getItem(int Index) 
        {
			// Unlike Remove, the index is not checked here, so a bad index throws from the
			// underlying list.
			return (RssItem)List[Index];
        }
    }
}
