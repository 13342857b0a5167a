/*
 * Hands out one shared OleDocumentPropertiesClass through a process-wide singleton. The object is
 * created in the private constructor and created again in GetDocument whenever the field is null.
 */
using DSOFile;

namespace Galvilix.Utility
{
	[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust")]
	internal class DSOFileManager
	{
		private DSOFileManager()
		{
			if (m_oDocument == null)
			{
				m_oDocument = new OleDocumentPropertiesClass();
			}
		}
		//Singleton
		public static readonly DSOFileManager Instance = new DSOFileManager();
		private OleDocumentPropertiesClass m_oDocument = null;
		public OleDocumentPropertiesClass GetDocument()
		{
			if (m_oDocument == null)
			{
				m_oDocument = new OleDocumentPropertiesClass();
			}
			return m_oDocument;
		}
	}
}
