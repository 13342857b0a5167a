/*
 * Reads keywords from, and prepends them to, the summary properties of OLE structured storage
 * documents through a COM document-properties object, with a file-extension list deciding which
 * files qualify. Each call opens the file, acts only on OLE files, closes it, and logs failures
 * rather than throwing them.
 */
using System;
using System.IO;
using Obveto.Resources;

namespace Obveto.DirectTag
{
	class DSOTagger
	{
		public static bool ValidOLEStructuredStorageFile(string filePath)
		{
			string fileExtension = Path.GetExtension(filePath);
			return ObvetoResources.EmbededTagsAllowedFiles.Contains(fileExtension.ToLower());
		}

		public static string ReadTags(string filePath)
		{
			try
			{
				// Stays empty for a non-OLE file, while a failure returns null, so callers can
				// tell the two cases apart.
				string currentKeywords = "";

				DSOFile.OleDocumentProperties oleDoc = new DSOFile.OleDocumentPropertiesClass();
				oleDoc.Open(filePath, true, DSOFile.dsoFileOpenOptions.dsoOptionDefault);

				if (oleDoc.IsOleFile)
				{
					currentKeywords = oleDoc.SummaryProperties.Keywords;
				}
				oleDoc.Close(false);
				return currentKeywords;
			}
			catch (Exception ex)
			{
                Logger.DBG.ERROR(ex.Message + " " + ex.StackTrace);
                return null;
			}
		}

		public static void WriteTag(string filePath,string tagValue)
		{
			try
			{
				DSOFile.OleDocumentProperties oleDoc = new DSOFile.OleDocumentPropertiesClass();
				oleDoc.Open(filePath, false, DSOFile.dsoFileOpenOptions.dsoOptionDefault);

				if (oleDoc.IsOleFile)
				{
					string keywords = "";
					// The new tag goes first: existing keywords "a, b" with tag "x" become "x, a,
					// b"; duplicates are not checked.
					if (string.IsNullOrEmpty(oleDoc.SummaryProperties.Keywords)) keywords = tagValue;
					else keywords = tagValue + ", " + oleDoc.SummaryProperties.Keywords;
					oleDoc.SummaryProperties.Keywords = keywords;
					oleDoc.Save();
				}
				oleDoc.Close(true);
			}
			catch (Exception ex)
			{
				Logger.DBG.ERROR(ex.Message + " " + ex.StackTrace);
			}
		}
	}
}
