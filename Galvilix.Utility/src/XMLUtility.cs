/*
 * Loads an XML file through a validating reader. During the load it switches the process-wide
 * current directory to a schema folder so schema references resolve there, and restores it in
 * finally. The one-argument overload uses the file's own folder.
 */
using System;
using System.Xml;
using System.IO;
using System.Resources;
using System.Security.Permissions;

namespace Galvilix.Utility
{
	[PermissionSet(SecurityAction.LinkDemand, Name="FullTrust")]	
	[PermissionSet(SecurityAction.InheritanceDemand, Name="FullTrust")]
	public class XMLUtility
	{
		public static XmlDocument LoadAndValidate(string path, string pathToSchema)
		{
			string cwd = Environment.CurrentDirectory;

			// Made absolute first, because after the directory change a relative path would
			// resolve against the schema folder.
			path = Path.GetFullPath(path);
			Environment.CurrentDirectory = pathToSchema;
			XmlDocument doc = new XmlDocument();
			try
			{
				using (Stream stream = File.OpenRead(path))
				{
					XmlTextReader tRead = new XmlTextReader(stream);
					XmlValidatingReader pRead = new XmlValidatingReader(tRead);
					doc.Load(pRead); 
				}
			}
			finally
			{
				Environment.CurrentDirectory = cwd;
			}

			return doc;
		}
		public static XmlDocument LoadAndValidate(string path)
		{
			return LoadAndValidate(path, Path.GetDirectoryName(Path.GetFullPath(path)));
		}
	}
}
