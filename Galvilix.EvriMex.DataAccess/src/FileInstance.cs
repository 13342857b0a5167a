using System;
using System.Xml;
using System.IO;

namespace Galvilix.EvriMex.DataAccess
{
	/// <summary>
	/// One backed-up version of a file: what the manifest records and what the stores write as
	/// the FileInstance element of a metadata (.dcm) file. Times are kept in UTC.
	/// </summary>
	[Serializable]
	public class FileInstance
	{
		#region Private Members
		private string mName;
		private string mType = Uri.UriSchemeFile;
		private string mChecksum;
		private FileAttributes mAttributes;
		private DateTime mCreationTimeUtc;
		private DateTime mLastWriteTimeUtc;
		private long mLength;
		private long mCompressedLength;
		private long mInstanceID;
		private long mFileID;
		private bool mDeleted;
		#endregion

		#region Public Properties
		public string Name
		{
			get { return mName;}
			set { mName = value;}
		}

		/// <summary>
		/// The item's scheme; "file" unless the item came from elsewhere.
		/// </summary>
		public string Type
		{
			get { return mType;}
			set { mType = value;}
		}

		public string Checksum
		{
			get { return mChecksum;}
			set { mChecksum = value;}
		}

		public FileAttributes Attributes
		{
			get { return mAttributes;}
			set { mAttributes = value;}
		}

		public DateTime CreationTime
		{
			get { return mCreationTimeUtc.ToLocalTime();}
		}

		public DateTime CreationTimeUtc
		{
			get { return mCreationTimeUtc;}
			set { mCreationTimeUtc = value.ToUniversalTime();}
		}

		public DateTime LastWriteTime
		{
			get { return mLastWriteTimeUtc.ToLocalTime();}
		}

		public DateTime LastWriteTimeUtc
		{
			get { return mLastWriteTimeUtc;}
			set { mLastWriteTimeUtc = value.ToUniversalTime();}
		}

		public long Length
		{
			get { return mLength;}
			set { mLength = value;}
		}

		public long CompressedLength
		{
			get { return mCompressedLength;}
			set { mCompressedLength = value;}
		}

		public long InstanceID
		{
			get { return mInstanceID;}
			set { mInstanceID = value;}
		}

		public long FileID
		{
			get { return mFileID;}
			set { mFileID = value;}
		}

		public bool Deleted
		{
			get { return mDeleted;}
			set { mDeleted = value;}
		}
		#endregion

		#region Construction
		public FileInstance()
		{
		}

		/// <summary>
		/// Describes only a path, as the stores do before converting it to a store path.
		/// </summary>
		public FileInstance(string name)
		{
			mName = name;
		}

		/// <summary>
		/// Times of any kind are taken; local and unspecified times are converted to UTC.
		/// </summary>
		public FileInstance(string name, string checksum, FileAttributes attributes, DateTime creationTime, DateTime lastWriteTime, long length, long instanceID)
		{
			mName = name;
			mChecksum = checksum;
			mAttributes = attributes;
			CreationTimeUtc = creationTime;
			LastWriteTimeUtc = lastWriteTime;
			mLength = length;
			mInstanceID = instanceID;
		}

		public FileInstance(string name, string checksum, FileAttributes attributes, DateTime creationTime, DateTime lastWriteTime, long length, long instanceID, bool deleted)
			: this(name, checksum, attributes, creationTime, lastWriteTime, length, instanceID)
		{
			mDeleted = deleted;
		}

		public FileInstance(string name, string type, string checksum, FileAttributes attributes, DateTime creationTimeUtc, DateTime lastWriteTimeUtc, long length, long instanceID, long fileID)
			: this(name, checksum, attributes, creationTimeUtc, lastWriteTimeUtc, length, instanceID)
		{
			mType = type;
			mFileID = fileID;
		}

		/// <summary>
		/// Reads the elements ToXml wrote inside the FileInstance element; elements no class
		/// knows are skipped.
		/// </summary>
		public FileInstance(Stream xmlStream)
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.IgnoreWhitespace = true;
			settings.IgnoreComments = true;
			using (XmlReader r = XmlReader.Create(xmlStream, settings))
			{
				IXmlLineInfo position = (IXmlLineInfo)r;
				r.MoveToContent();
				r.Read();
				while (!r.EOF)
				{
					if (r.NodeType != XmlNodeType.Element)
					{
						r.Read();
						continue;
					}
					// HandleXmlNode reads the elements it knows and leaves the reader on the next
					// node; when it read nothing, the element is skipped.
					int line = position.LineNumber;
					int column = position.LinePosition;
					HandleXmlNode(r);
					if (line == position.LineNumber && column == position.LinePosition)
						r.Skip();
				}
			}
		}
		#endregion

		/// <summary>
		/// Writes the instance as child elements of the element the caller has opened. Times are
		/// written as UTC ticks, so an instance that never had its times set still writes.
		/// </summary>
		public virtual void ToXml(XmlWriter w)
		{
			w.WriteElementString("name", mName);
			w.WriteElementString("type", mType);
			w.WriteElementString("checksum", mChecksum);
			w.WriteElementString("attributes", ((int)mAttributes).ToString());
			w.WriteElementString("creationtime", mCreationTimeUtc.Ticks.ToString());
			w.WriteElementString("lastwritetime", mLastWriteTimeUtc.Ticks.ToString());
			w.WriteElementString("length", mLength.ToString());
			w.WriteElementString("compressedlength", mCompressedLength.ToString());
			w.WriteElementString("instanceid", mInstanceID.ToString());
			w.WriteElementString("fileid", mFileID.ToString());
			w.WriteElementString("deleted", mDeleted.ToString());
		}

		/// <summary>
		/// Reads one element written by ToXml when the reader stands on it, leaving the reader on
		/// the node after it.
		/// </summary>
		protected virtual void HandleXmlNode(XmlReader r)
		{
			if (r.NodeType != XmlNodeType.Element)
				return;

			switch (r.Name)
			{
				case "name":
					mName = r.ReadElementString("name");
					break;
				case "type":
					mType = r.ReadElementString("type");
					break;
				case "checksum":
					mChecksum = r.ReadElementString("checksum");
					break;
				case "attributes":
					mAttributes = (FileAttributes)Convert.ToInt32(r.ReadElementString("attributes"));
					break;
				case "creationtime":
					mCreationTimeUtc = new DateTime(Convert.ToInt64(r.ReadElementString("creationtime")), DateTimeKind.Utc);
					break;
				case "lastwritetime":
					mLastWriteTimeUtc = new DateTime(Convert.ToInt64(r.ReadElementString("lastwritetime")), DateTimeKind.Utc);
					break;
				case "length":
					mLength = Convert.ToInt64(r.ReadElementString("length"));
					break;
				case "compressedlength":
					mCompressedLength = Convert.ToInt64(r.ReadElementString("compressedlength"));
					break;
				case "instanceid":
					mInstanceID = Convert.ToInt64(r.ReadElementString("instanceid"));
					break;
				case "fileid":
					mFileID = Convert.ToInt64(r.ReadElementString("fileid"));
					break;
				case "deleted":
					mDeleted = Convert.ToBoolean(r.ReadElementString("deleted"));
					break;
			}
		}

		public override string ToString()
		{
			return String.Format("{0} (instance {1}, checksum {2})", mName, mInstanceID, mChecksum);
		}
	}
}
