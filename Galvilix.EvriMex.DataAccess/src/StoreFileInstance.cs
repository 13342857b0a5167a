/*
 * Extends FileInstance with a store location, a metadata location and an encrypted flag, and
 * carries the store location and flag through XML alongside the base fields. ToXml writes the base
 * elements first and then two extra elements. HandleXmlNode lets the base see each node before
 * matching those two element names. The metadata location is neither written nor read here.
 */
using System;
using System.Xml;
using System.IO;

namespace Galvilix.EvriMex.DataAccess
{
	[Serializable]
	public class StoreFileInstance : FileInstance
	{
		#region Private Members
		private string mStoreLocation;
		private string mMetaDataFileLocation;
		private bool mEncrypted;
		#endregion

		#region Public Properties
		public string StoreLocation
		{
			get { return mStoreLocation;}
			set { mStoreLocation = value;}
		}

		public string MetaDataLocation
		{
			get { return mMetaDataFileLocation;}
			set { mMetaDataFileLocation = value;}
		}

		public bool Encrypted
		{
			get {return mEncrypted;}
			set {mEncrypted = value;}
		}
		#endregion

		#region Construction
		public StoreFileInstance()
		{

		}

		public StoreFileInstance(string name, string checksum, FileAttributes attributes, DateTime creationTime, DateTime lastWriteTime, long length, long instanceID)
			: base(name,checksum,attributes,creationTime,lastWriteTime,length,instanceID)
		{
		}

		public StoreFileInstance(string name, string checksum, FileAttributes attributes, DateTime creationTime, DateTime lastWriteTime, long length, long instanceID, string storeLocation)
			: base(name,checksum,attributes,creationTime,lastWriteTime,length,instanceID)
		{
			StoreLocation = storeLocation;
		}

		/// <summary>
		/// Unlike the other constructors, this one also carries over Type and FileID. The store
		/// location, metadata location and encrypted flag stay at null and false.
		/// </summary>
		public StoreFileInstance(FileInstance fi)
			: base(fi.Name, fi.Type, fi.Checksum, fi.Attributes, fi.CreationTimeUtc, fi.LastWriteTimeUtc, fi.Length, fi.InstanceID, fi.FileID)
		{
		}

		public StoreFileInstance(Stream xmlStream)
			: base(xmlStream)
		{

		}
		#endregion

		public override void ToXml(XmlWriter w)
		{
			base.ToXml(w);
			w.WriteElementString("storelocation", mStoreLocation);
			// bool.ToString writes "True" or "False", which Convert.ToBoolean on the read side
			// parses back.
			w.WriteElementString("encrypted", mEncrypted.ToString());
		}

		protected override void HandleXmlNode(XmlReader r)
		{
			base.HandleXmlNode(r);

			if (r.NodeType == XmlNodeType.Element)
				switch (r.Name)
				{
					case "storelocation":
						mStoreLocation = r.ReadElementString("storelocation");
						break;
					case "encrypted":
						// Convert.ToBoolean throws FormatException on any text other than true or
						// false.
						mEncrypted = Convert.ToBoolean(r.ReadElementString("encrypted"));
						break;
				}
		}

		public object Clone()
		{
			// This is a shallow copy, so all fields, including the base ones, are copied by value
			// or reference.
			return this.MemberwiseClone();
		}
	}
}
