using System;
using System.Net;
using System.Xml;
using Galvilix.Utility;

namespace Galvilix.EvriMex.Utility
{
	/// <summary>
	/// Reads an RSS 2.0 (or, in RdfMode, RSS 1.0/RDF) feed into an RssFeed. A feed that cannot be
	/// fetched or read comes back with ErrorMessage set.
	/// </summary>
	public class RssReader
	{
		private bool mRdfMode = false;
		private int mCount = 0;

		public bool RdfMode
		{
			get { return mRdfMode; }
			set { mRdfMode = value; }
		}

		/// <summary>
		/// Number of items in the feed last retrieved.
		/// </summary>
		public int Count
		{
			get { return mCount; }
		}

		public static RssFeed GetFeed(string url)
		{
			return new RssReader().Retrieve(url);
		}

		public RssFeed Retrieve(string url)
		{
			RssFeed feed = new RssFeed();
			feed.Items = new RssItems();
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				using (WebClient client = new WebClient())
					doc.LoadXml(client.DownloadString(url));
				XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
				ns.AddNamespace("rdf", "http://www.w3.org/1999/02/22-rdf-syntax-ns#");
				ns.AddNamespace("rss", "http://purl.org/rss/1.0/");
				ns.AddNamespace("dc", "http://purl.org/dc/elements/1.1/");
				XmlNode channel = doc.SelectSingleNode(mRdfMode ? "/rdf:RDF/rss:channel" : "/rss/channel", ns);
				if (channel == null)
					throw new XmlException("No channel in the feed");

				feed.Title = Text(channel, "title", ns);
				feed.Description = Text(channel, "description", ns);
				feed.Link = Text(channel, "link", ns);
				feed.Language = Text(channel, "language", ns);
				feed.Copyright = Text(channel, "copyright", ns);
				feed.Webmaster = Text(channel, "webMaster", ns);
				feed.PubDate = Text(channel, "pubDate", ns);
				feed.LastBuildDate = Text(channel, "lastBuildDate", ns);
				feed.Category = Text(channel, "category", ns);
				feed.Generator = Text(channel, "generator", ns);
				feed.Ttl = Text(channel, "ttl", ns);
				feed.ManagingEditor = Text(channel, "managingEditor", ns);

				foreach (XmlNode node in doc.SelectNodes(mRdfMode ? "/rdf:RDF/rss:item" : "/rss/channel/item", ns))
				{
					RssItem item = new RssItem();
					item.Title = Text(node, "title", ns);
					item.Description = Text(node, "description", ns);
					item.Link = Text(node, "link", ns);
					item.Author = mRdfMode ? Text(node, "dc:creator", ns) : Text(node, "author", ns);
					item.Comments = Text(node, "comments", ns);
					item.Pubdate = mRdfMode ? Text(node, "dc:date", ns) : Text(node, "pubDate", ns);
					item.Guid = Text(node, "guid", ns);
					item.Xml = node.OuterXml;
					XmlElement enclosure = node.SelectSingleNode("enclosure") as XmlElement;
					if (enclosure != null)
					{
						item.Enclosure.Url = enclosure.GetAttribute("url");
						item.Enclosure.Type = enclosure.GetAttribute("type");
						long length;
						long.TryParse(enclosure.GetAttribute("length"), out length);
						item.Enclosure.Length = length;
					}
					// The share site's own elements: tags (comma separated), star rating, upload date, thumbnail.
					item.Tags = Text(node, "tags", ns);
					item.Ratings = Text(node, "ratings", ns);
					item.UpdloadDate = Text(node, "uploaddate", ns);
					item.PreThumb = Text(node, "prethumb", ns);
					feed.Items.Add(item);
				}
			}
			catch (Exception e)
			{
				DBG.ERROR("RssReader::Retrieve() - " + url + " - " + e.Message);
				feed.ErrorMessage = e.Message;
			}
			mCount = feed.Items.Count;
			return feed;
		}

		private string Text(XmlNode parent, string name, XmlNamespaceManager ns)
		{
			if (mRdfMode && name.IndexOf(':') < 0)
				name = "rss:" + name;
			XmlNode node = parent.SelectSingleNode(name, ns);
			return node == null ? string.Empty : node.InnerText;
		}

		/// <summary>
		/// Writes the first count articles of the feed as text files under baseDir (an iPod's Notes).
		/// </summary>
		public void CreateRssFiles(RssFeed feed, string baseDir, int count)
		{
			RssFileMaker maker = new RssFileMaker(feed);
			maker.MaxItems = count;
			maker.CreateRssFileContents(baseDir);
		}
	}
}
