using System;
using System.Xml;
using System.Collections;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Security.Permissions;
using Galvilix.Utility;
using Galvilix.Interop;

namespace Galvilix.EvriMex
{
	#region class ProviderInfo

	[Serializable]
	[PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
	[PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
	public class ProviderInfo
	{
		#region Data

		private Guid mID;
		private string mName;
		private string mStrongName;
		private string mVersion;
		private string mTypeId;

		#endregion

		#region Properties

		public Guid ID
		{
			get { return mID; }
			set { mID = value; }
		}

		public string Name
		{
			get { return mName; }
			set { mName = value; }
		}

		public string StrongName
		{
			get { return mStrongName; }
			set { mStrongName = value; }
		}

		public string Version
		{
			get { return mVersion; }
			set { mVersion = value; }
		}

		/// <summary>
		/// The ID the provider is registered under in RegisteredProviders.xml.
		/// </summary>
		public string TypeId
		{
			get { return mTypeId; }
			set { mTypeId = value; }
		}

		#endregion

		#region Constructor

		public ProviderInfo(Guid id, string name, string typeId)
		{
			mID = id;
			mName = name;
			mTypeId = typeId;
		}

		/// <summary>
		/// Needs an ID attribute in Guid form and Name, StrongName and Version child elements; a
		/// missing element throws NullReferenceException.
		/// </summary>
		protected ProviderInfo(System.Xml.XmlElement element)
		{
			mID = new Guid(element.GetAttribute("ID"));
			mName = element["Name"].InnerText;
			mStrongName = element["StrongName"].InnerText;
			mVersion = element["Version"].InnerText;
		}

		/// <summary>
		/// Keyed by provider ID; a duplicate ID makes Hashtable.Add throw, so the whole load fails.
		/// </summary>
		public static Hashtable LoadProviderInfo(System.Xml.XmlDocument doc)
		{
			Hashtable nodePool = new Hashtable();
			XmlNodeList nodes = doc.SelectNodes("/Providers/Provider");
			foreach (XmlElement element in nodes)
			{
				ProviderInfo node = new ProviderInfo(element);
				nodePool.Add(new Guid(element.GetAttribute("ID")), node);
			}

			return nodePool;
		}

		#endregion
	}

	#endregion
}
