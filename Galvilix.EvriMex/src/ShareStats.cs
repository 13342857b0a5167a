/*
 * Holds one share's descriptive text, links, flags and media counters as public fields of a
 * serializable class; every field has a default, so a new instance starts with empty strings and
 * zero counts.
 */
using System;

namespace Galvilix.EvriMex
{
	[System.Serializable]
	[System.CLSCompliant(false)]
	public class ShareStats
	{
		public string user_name = String.Empty;
		public string share_name = String.Empty;
		public string rss_url = String.Empty;
		public string pic_url = String.Empty;
		public string pic_update_date = String.Empty;
		public string display_text = String.Empty;
		public string is_public = String.Empty;
		public string share_perm = String.Empty;
		public string gallery_url = String.Empty;
		public string news_topic = String.Empty;
		public string news_url = String.Empty;

		public string description = String.Empty;
		public string subject = String.Empty;	
		public string message = String.Empty;
		public string timestamp = String.Empty;
        public string can_upload = String.Empty;
        public string preview_thumb_urls = String.Empty;

        public long total_count = 0;
        public long total_size = 0;
		public long image_count = 0;
		public long image_size = 0;
		public long video_size = 0;
		public long video_count = 0;
		public long subscriber_count = 0;
		public long viewer_count = 0;

		/// <summary>
		/// Unlike the text fields above, which start empty, these two flags start as "0", so an
		/// unset value reads as false.
		/// </summary>
		public string auto_join = "0";//default to false
		public string has_joined = "0";//default to false


		/// <summary>
		/// Does nothing itself; all defaults come from the field initializers.
		/// </summary>
		public ShareStats() 
		{
		}

	}
}
