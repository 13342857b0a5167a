using System;
using System.IO;

using Galvilix.Utility;

namespace Galvilix.EvriMex.DataAccess
{
	/// <summary>
	/// Reads the known applications once, from config\KnownApplications.xml, and answers the
	/// file types of an application or category.
	/// </summary>
	public class KnownApplicationsHelper
	{
		public static readonly KnownApplicationsHelper Instance = new KnownApplicationsHelper();

		private KnownApplications mKnownApplications;

		private KnownApplicationsHelper()
		{
		}

		public KnownApplications KnownApplications
		{
			get
			{
				lock (this)
				{
					if (mKnownApplications == null)
					{
						KnownApplications apps = new KnownApplications();
						string path = ConfigManager.Instance.PathToConfig(@"config\KnownApplications.xml");
						if (File.Exists(path))
						{
							apps.ReadXml(path);
						}
						else
						{
							DBG.ERROR("KnownApplicationsHelper - " + path + " not found");
						}
						mKnownApplications = apps;
					}
					return mKnownApplications;
				}
			}
		}

		/// <summary>
		/// The file types of an application, or an empty array if the ID is not known.
		/// </summary>
		public string[] GetFileTypes(Guid applicationID)
		{
			foreach (KnownApplications.ApplicationRow row in KnownApplications.Application)
			{
				if (string.Compare(row.ID, applicationID.ToString(), true) == 0)
				{
					return row.GetFileTypes();
				}
			}
			return new string[0];
		}
	}
}
