/*
 * Reads user, password, base URL and a command from the arguments, logs in through
 * GalleryProtocol, then sends the command to the matching protocol call. Each command checks its
 * exact argument count and prints usage on a mismatch. upload-dir creates an album and adds each
 * .jpg or .gif file of a directory to it, captioned with the file name. Exceptions are printed to
 * the console.
 */
using System;

using System.Collections;

using System.IO;

using GalleryClient;

namespace GalleryUploader
{
	class MainClass
	{
		[STAThread]
		static void Main(string[] args)
		{
			try
			{
				// The four shared arguments come first, so with fewer than four no command can be
				// read and usage is shown before connecting.
				if (args.Length < 4)
				{
					printUsage();
					return;
				}
			
				string user = args[0];
				string pass = args[1];
				string baseurl = args[2];
				string cmd = args[3];

			
				GalleryProtocol prot = new GalleryProtocol(baseurl);
			
				// Login must succeed before any command runs; on failure Main returns without
				// printing anything itself.
				if (!prot.doLogin(user, pass))
					return;
			
			
				if ("fetch-albums".Equals(cmd))
					prot.doFetchAlbums();
				else if ("add-item".Equals(cmd))
				{
					// Seven arguments in all: the four shared ones plus album, caption and file.
					if (args.Length != 7)
					{
						printUsage();
						return;
					}
				
					string album = args[4];
					string caption = args[5];
                
					string filepath = args[6];
				
					// The empty Hashtable sends no extra properties with the item.
					prot.doAddItem(album, caption, new FileInfo(filepath), new Hashtable());
				}
				else if ("new-album".Equals(cmd))
				{
					if (args.Length != 8)
					{
						printUsage();
						return;
					}
				
					string parent = args[4];
					string album = args[5];
					string title = args[6];
					string description = args[7];
				
					prot.doNewAlbum(parent, album, title, description);
				}
				else if ("album-properties".Equals(cmd))
				{
					if (args.Length != 5)
					{
						printUsage();
						return;
					}
				
					string album = args[4];
				
					prot.doAlbumProperties(album);
				}
				else if ("upload-dir".Equals(cmd))
				{
					if (args.Length != 6)
					{
						printUsage();
						return;
					}
				
					string newalbum = args[4];
					string imagesdir = args[5];
				
					doUploadDir(prot, newalbum, imagesdir);
				}
			} 
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
		}

		private static void doUploadDir(GalleryProtocol prot, string newAlbumName, string imagesDir)
		{
			// A failed album creation stops the upload before the directory is read.
			if (!prot.doNewAlbum("", newAlbumName, "", ""))
				Console.WriteLine("Failed to create top-level album: " + newAlbumName);
			else
			{
				DirectoryInfo dir = new DirectoryInfo(imagesDir);
			
				if (!dir.Exists)
					Console.WriteLine("Directory not found: " + imagesDir);
				else
				{
					FileInfo[] files = dir.GetFiles();
				
					foreach (FileInfo finfo in files)
					{
						// Lowercasing first lets "PHOTO.JPG" match; other files are only reported.
						if (finfo.Name.ToLower().EndsWith(".jpg") || finfo.Name.ToLower().EndsWith(".gif"))
						{
							// A failed file is reported and the loop goes on with the rest.
							if (prot.doAddItem(newAlbumName, finfo.Name, finfo, new Hashtable()))

								Console.WriteLine("Successfully uploaded file: " + finfo.FullName);
							else
								Console.WriteLine("Failed to upload file: " + finfo.FullName);
						
						}
						else
							Console.WriteLine("Not uploading file: " + finfo.FullName);
					}
				}
			}
		}

		private static void printUsage()
		{
			Console.WriteLine("Usage: GalleryUploader.exe <user> <pass> <baseurl> <cmd> [options]");
			Console.WriteLine("Commands and options:");
			Console.WriteLine("\tfetch-albums: N/A");
			Console.WriteLine("\tadd-item: <albumname> <caption> <imagefile>");
			Console.WriteLine("\tnew-album: <parentname> <albumname> <title> <description>");
			Console.WriteLine("\talbum-properties: <albumname>");
			Console.WriteLine("\tupload-dir: <newalbumname> <imagesdir>");
		}
	}
}
