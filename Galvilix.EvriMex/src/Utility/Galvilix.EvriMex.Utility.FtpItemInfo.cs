/*
 * Serializable holder for one FTP listing entry: its path, whether it is a directory or a file,
 * and its modification time. Each property is set independently, with no check between them, and
 * linking or inheriting code must have full trust.
 */
using System;
using System.Security.Permissions;

namespace Galvilix.EvriMex.Utility
{
	[Serializable()]
	[PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
	[PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
	public class FtpItemInfo 
	{
		string itemPath;
		bool isDirectory;
		bool isFile;
		DateTime modifiedTime;

		public String ItemPath{
			get{return itemPath;}
			set{itemPath = value;}
		}
		public bool IsDirectory{
			get{return isDirectory;}
			set{isDirectory = value;}
		}
		public bool IsFile{
			get{return isFile;}
			set{isFile = value;}
		}
		public DateTime ModifiedTime{
			get{return modifiedTime;}
			set{modifiedTime = value;}
		}
	}
}
