/*
 * Embeds a keyword tag into JPEG or TIFF images: a native writer produces a tagged temporary copy
 * beside the file, and that copy then replaces the original. Writing goes ahead only for short
 * tags and for files that can be opened for writing; each failure is logged, and a leftover
 * temporary file is deleted where possible.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using Obveto.Resources;

namespace Obveto.DirectTag
{
	class ImageTagger
	{
		/// <summary>
		/// Native export that writes the tagged copy of inFilePath to outFilePath and reports
		/// success; paths are passed as wide strings, tag and type as ANSI.
		/// </summary>
		[DllImport("Gartelix.ShellExtension.WicIO.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool WriteKeyword([MarshalAs(UnmanagedType.LPWStr)]string inFilePath, [MarshalAs(UnmanagedType.LPWStr)] string outFilePath, [MarshalAs(UnmanagedType.LPWStr)] string filter, [MarshalAs(UnmanagedType.LPStr)] string info, [MarshalAs(UnmanagedType.LPStr)] string fileType);

		public static bool TaggableFile(string filePath)
		{
			string fileExtension = Path.GetExtension(filePath);
			return ObvetoResources.EmbededTagsAllowedImageFiles.Contains(fileExtension.ToLower());
		}

		public static void WriteTag(string inFilePath, string tag)
		{
			try
			{
                // Tags of 64 characters or more are skipped without logging.
                if (tag.Length >= 64) return;
				#region File availability check
				bool inuse = false;
				FileStream fs = null;
				try
				{
					try
					{
						// Probe only: any failure to open the file read-write counts as in use and
						// skips the tag, and the stream is closed at once.
						fs = new FileStream(inFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
					}
					catch (Exception ex1)
					{
						inuse = true;
						Logger.DBG.WARNING("File in use. Skipped. " + ex1.Message);
					}
				}
				finally
				{
					if (fs != null) fs.Close();
				}
				#endregion

				if (!inuse)
				{
					string outFilePath = inFilePath + ".tmp";
					string ext = Path.GetExtension(inFilePath);
					bool writeSuceeded = false;
					try
					{
						// Other extensions leave writeSuceeded false and are handled as invalid
						// images below.
						switch (ext.ToLower())
						{
							case ".jpg":
							case ".jpeg":
								writeSuceeded = WriteKeyword(inFilePath, outFilePath, ObvetoResources.KeywordsJpegFilter, tag, "jpg");
								break;
							case ".tif":
							case ".tiff":
								writeSuceeded = WriteKeyword(inFilePath, outFilePath, ObvetoResources.KeywordsTiffFilter, tag, "tiff");
								break;
						}
					}
					catch (Exception ex2)
					{
						Logger.DBG.ERROR("Write keyword error: " + ex2.Message + " " + ex2.StackTrace);
						try
						{
							if (File.Exists(outFilePath))
							{
								File.Delete(outFilePath);
							}
						}
						catch (Exception ex3)
						{
							Logger.DBG.ERROR("Delete exception(write keyword error): " + ex3.Message + " " + ex3.StackTrace);
						}
					}
					if (!writeSuceeded)
					{
						Logger.DBG.ERROR("Invalid image file: " + inFilePath);
						try
						{
							if (File.Exists(outFilePath))
							{
								File.Delete(outFilePath);
							}
						}
						catch (Exception ex4)
						{
							Logger.DBG.ERROR("Delete exception(invalid image file): " + ex4.Message + " " + ex4.StackTrace);
						}
						return;
					}
					try
					{
						// The original is deleted before the temporary copy is moved onto its
						// name, since File.Move will not overwrite an existing file.
						if (File.Exists(outFilePath))
						{
							File.Delete(inFilePath);
							File.Move(outFilePath, inFilePath);
						}

					}
					catch (Exception ex5)
					{
						Logger.DBG.ERROR("Error renaming file: " + ex5.Message);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.DBG.ERROR("Other exception: " + ex.Message + " " + ex.StackTrace);
			}
		}
	}
}
