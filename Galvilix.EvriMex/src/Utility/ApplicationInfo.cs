using System;
using System.Collections;
using System.Xml;

namespace Galvilix.EvriMex.Utility
{
	/// <summary>
	/// One application of a known-applications document (config\KnownApplications.xml), for the
	/// ProcessingRule built with an application ID.
	/// </summary>
	public class ApplicationInfo
	{
		private Guid mID;
		private ArrayList mFileTypes = new ArrayList();

		protected ApplicationInfo(XmlElement element)
		{
			mID = new Guid(element["ID"].InnerText);
			XmlElement types = element["FileTypes"];
			if (types != null)
			{
				mFileTypes.AddRange(types.InnerText.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
			}
		}

		public Guid ID
		{
			get { return mID; }
		}

		public ArrayList FileTypes
		{
			get { return mFileTypes; }
		}

		/// <summary>
		/// The applications of the document, keyed by their ID.
		/// </summary>
		public static Hashtable LoadApplicationInfo(XmlDocument doc)
		{
			Hashtable table = new Hashtable();
			foreach (XmlElement element in doc.SelectNodes("/KnownApplications/Application"))
			{
				ApplicationInfo info = new ApplicationInfo(element);
				table[info.ID] = info;
			}
			return table;
		}
	}
}
