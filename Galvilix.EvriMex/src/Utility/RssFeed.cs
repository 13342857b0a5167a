using System;

namespace Galvilix.EvriMex.Utility
{
	/// <summary>
	/// Describes a generic RSS feed.
	/// </summary>
	[Serializable]
	public struct RssFeed
	{
		/// <summary>
		/// This is a struct, so assigning or passing a feed copies every field.
		/// </summary>
		public string			Title;						// required
		public string			Description;				// required
		public string			Link;						// required
	
		public string			Language;					// optional
		public string			Copyright;
		public string			Webmaster;
	
		/// <summary>
		/// Dates and Ttl stay as strings, so callers must parse them themselves.
		/// </summary>
		public string			PubDate;
		public string			LastBuildDate;
	
		public string			Category;
		public string			Generator;
	
		public string			Ttl;
		public string			Rating;
		public string			Skiphours;
		public string			Skipdays;
		public string			ManagingEditor;
	
		public RssItems			Items;
	
		public string			ErrorMessage;				// Not part of the RSS...
	}
}
