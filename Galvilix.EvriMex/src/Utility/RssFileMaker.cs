using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using Galvilix.Utility;

namespace Galvilix.EvriMex.Utility
{
	/// <summary>
	/// Writes up to MaxItems feed items as text notes, one folder per feed title.
	/// </summary>
	public class RssFileMaker
	{
		#region Constant

		public const string IPOD_RSS_FOLDER = @"Notes\Gartelix-RSS News";

		#endregion

		#region Data Member

		private RssFeed mRssFeed;

		private int maxItems = 5;

		#endregion

		#region Constructor

		public RssFileMaker(RssFeed feed)
		{
			mRssFeed = feed;
		}

		#endregion

		#region Properties

		public int MaxItems 
		{
			get { return maxItems; }
			set { maxItems = value; }
		}

		#endregion

		#region Methods

		/// <summary> 
		/// Create RSS file contents to specified directory 
		/// </summary> 
		/// <param name="dest"></param> 
		public void CreateRssFileContents(string dest)
		{
			// dest is joined to the folder by plain concatenation, so it must end with a
			// separator. The feed folder is deleted first so old items don't remain.
			string feed_name = ValidateRssString(mRssFeed.Title);
			string dst_folder = Path.Combine(dest + IPOD_RSS_FOLDER, feed_name);
			if (feed_name.Trim('.', ' ').Length > 0 && Directory.Exists(dst_folder)) {
				Directory.Delete(dst_folder, true);
			}
			// Zero means all items. This changes maxItems itself, so the reduced limit stays for
			// later calls.
			if (maxItems == 0 || maxItems > mRssFeed.Items.Count) {
				maxItems = mRssFeed.Items.Count;
			}

			for (int i = 0; i < maxItems; ++i) { 
				System.Threading.Thread.Sleep(100);
				StringBuilder contentOfItem = new StringBuilder();

				// Items whose titles reduce to the same 30 characters write to the same file, and
				// the later one replaces the earlier.
				string file_name = string.Format("{0}\\{1}.txt", dst_folder, ValidateRssString(mRssFeed.Items[i].Title));

				contentOfItem.Append("<TITLE>"); 
				contentOfItem.Append(mRssFeed.Items[i].Title); 
				contentOfItem.Append("</TITLE>\r\n"); 
				contentOfItem.Append(mRssFeed.Items[i].Title + "\r\n"); 
				contentOfItem.Append(mRssFeed.Items[i].Pubdate + "\r\n"); 
				contentOfItem.Append("----------------------------------\r\n"); 
				contentOfItem.Append(mRssFeed.Items[i].Description);


				OLPIMBase.CreateFile(file_name, contentOfItem.ToString());
			}
		}

		public static string ValidateRssString(string path)
		{
			StringBuilder result = new StringBuilder();
			// Cuts to 30 characters before removing characters that are not allowed in file names,
			// so the result may be shorter. A null path throws.
			if (path.Length > 30) {
				path = path.Substring(0, 30);
			}
			foreach (char c in path) { 
				switch (c) { 
					case '\\' 
						: // back slash 
					case '/' : // slash 
					case ':' : // colon
					case '*' : // asterisk
					case '?' : // question
					case '<' : // lt sign 
					case '>' : // gt sign 
					case '"' : // double quote 
					case '|' : // vert bar 
						continue; 
					default 
						: 
						result.Append(c); 
						break; 
				} 
			}
			return result.ToString(); 
		}

		/// <summary>
		/// Writes the current UTC time as the last-updated stamp. Errors are logged and swallowed.
		/// </summary>
		public static void CreateRssDummmyFile()
		{
			try { 
				string path = SpecialPaths.GetSpecialPath("[RssFolder]"); 
				string file_name = string.Format("{0}\\{1}", path, "gartelix.rss"); 
				string context = DateTime.Now.ToUniversalTime().ToString("yyyyMMddTHHmmssZ"); //Last updated time 

				if (File.Exists(file_name)) { 
					// Opening an existing file without truncating overwrites from the start, so a
					// longer old content would leave trailing bytes.
					using (FileStream fs = new FileStream(file_name, FileMode.Open, FileAccess.Write,
						FileShare.None, (int)context.Length, false)) { 
						using (StreamWriter sw = new StreamWriter(fs, UTF8Encoding.UTF8)) { 
							sw.WriteLine(context); 
							sw.Flush(); 
							sw.Close();  
						} 
					} 
				} 
				else { 
					OLPIMBase.CreateFile(file_name, context); 
				} 
			} 
			catch (Exception fe) { 
				DBG.WARNING(fe.ToString()); 
			} 
		}

		public static Hashtable RssFeedsDefault() 
		{ 
			Hashtable hash = new Hashtable();
			hash["Yahoo! News: Top Stories"] = "http://rss.news.yahoo.com/rss/topstories"; 
			hash["Yahoo! News: U.S. National"] = "http://rss.news.yahoo.com/rss/us"; 
			hash["Yahoo! News: World"] = "http://rss.news.yahoo.com/rss/world"; 
			hash["Yahoo! News: Business"] = "http://rss.news.yahoo.com/rss/business"; 
			hash["Yahoo! News: Technology"] = "http://rss.news.yahoo.com/rss/tech"; 
			hash["Yahoo! News: Entertainment"] = "http://rss.news.yahoo.com/rss/entertainment"; 
			hash["Yahoo! News: Sports"] = "http://rss.news.yahoo.com/rss/sports"; 
			hash["Yahoo! News: Oddly Enough"] = "http://rss.news.yahoo.com/rss/oddlyenough"; 
			return hash; 
		} 

		/// <summary>
		/// Deletes every existing RssSites key, then writes each child node as "url,True|False"
		/// under its text. Nodes with the same text overwrite one another.
		/// </summary>
		public static void SaveRssSetttings(TreeNode rssNode) { 
			string[,] prevword = ConfigManager.Instance.GetSettingAll(ConfigManager.ConfigFile.EvriMexConfig, "RssSites");

			// Remove 
			if (prevword != null) { 
				for (int i = 0; i < prevword.GetLength(0); i++) { 
					ConfigManager.Instance.DeleteKey(ConfigManager.ConfigFile.EvriMexConfig, "RssSites", prevword[i, 0]); 
				} 
			}


			// Add New 
			for (int i = 0, count = rssNode.Nodes.Count; i < count; ++i) { 
				var node = rssNode.Nodes[i];
				string key = node.Text; 
				// Each node's Tag must be a string URL, or the cast throws.
				string url =(string)node.Tag; 
				string val = string.Format("{0},{1}", url, node.Checked ? "True" : "False"); 
				ConfigManager.Instance.SaveSettingStr(ConfigManager.ConfigFile.EvriMexConfig, "RssSites", key, val); 
			}

			// Always stores 5, whatever MaxItems is set to.
			ConfigManager.Instance.SaveSettingInt(ConfigManager.ConfigFile.EvriMexConfig, "Setting", "NumArticles", 5);
		}


		#endregion

	}
}
