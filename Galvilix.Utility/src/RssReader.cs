/*
 * Serializable value types holding an RSS channel and a single entry, with every element kept as
 * an unparsed string, dates and TTL included. RssFeed holds its entries in Items and also has an
 * ErrorMessage field beside the channel data. As structs, a default instance has every string
 * field null.
 */
using System;

namespace Galvilix.Utility
{
	[Serializable]
	public struct RssFeed 
	{
		public  String          Title; 
		public  String          Description;
		public  String          Link; 
		public  String          Language;
		public  String          Copyright;
		public  String          Webmaster;
		public  String          PubDate;
		public  String          LastBuildDate; 
		public  String			Category; 
		public  String			Generator; 
		public  String			Ttl; 
		public  String			Rating; 
		public  String			Skiphours; 
		public  String			Skipdays; 
		public  String			ManagingEditor;
		public  RssItems        Items;
		public  String          ErrorMessage;
	}

	[Serializable]
	public struct RssItem 
	{
		public  String	    Title; 
		public  String	    Description; 
		public  String	    Link; 
		public  String		Author;
		public  String		Comments;
		public  String		Pubdate; 
		public  String		Guid;
	}
}
