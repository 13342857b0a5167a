// Stand-in for the GalleryClient library: a client of a photo gallery's remote protocol over HTTP
// (<base url>gallery_remote2.php; the site here is stubs/webservices/svc_gallery.py).
// Only the members GalleryUploader (009) and GalleryFileStore (006) call.
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;

namespace GalleryClient
{
	public class GalleryProtocol
	{
		private string mUrl;
		private CookieContainer mCookies = new CookieContainer();

		public GalleryProtocol(string baseurl)
		{
			mUrl = baseurl.TrimEnd('/') + "/gallery_remote2.php";
		}

		/// <summary>Signs in; the session cookie is kept for the later commands.</summary>
		public bool doLogin(string user, string pass)
		{
			return send("login", new string[] { "uname", user, "password", pass }, null, null) != null;
		}

		/// <summary>Lists the user's albums: name, title and parent, one a line.</summary>
		public bool doFetchAlbums()
		{
			Hashtable reply = send("fetch-albums", new string[0], null, null);
			if (reply == null)
				return false;
			int count = int.Parse((string)reply["album_count"]);
			for (int i = 1; i <= count; i++)
				Console.WriteLine("{0}\t{1}\t{2}", reply["album.name." + i], reply["album.title." + i], reply["album.parent." + i]);
			return true;
		}

		/// <summary>Uploads a file into an album with its caption; extra fields go along as extrafield.name.</summary>
		public bool doAddItem(string album, string caption, FileInfo file, Hashtable extraFields)
		{
			ArrayList fields = new ArrayList(new string[] { "set_albumName", album, "caption", caption, "userfile_name", file.Name });
			foreach (DictionaryEntry entry in extraFields)
			{
				fields.Add("extrafield." + entry.Key);
				fields.Add(entry.Value.ToString());
			}
			return send("add-item", (string[])fields.ToArray(typeof(string)), "userfile", file) != null;
		}

		/// <summary>Makes an album; an empty parent name makes a top-level one.</summary>
		public bool doNewAlbum(string parent, string album, string title, string description)
		{
			return send("new-album", new string[] { "set_albumName", parent, "newAlbumName", album,
				"newAlbumTitle", title, "newAlbumDesc", description }, null, null) != null;
		}

		/// <summary>Makes sure the album is there: one that exists already counts as made.</summary>
		public bool doCreateAlbum(string parent, string album, string title, string description)
		{
			Hashtable reply = send("fetch-albums", new string[0], null, null);
			if (reply == null)
				return false;
			int count = int.Parse((string)reply["album_count"]);
			for (int i = 1; i <= count; i++)
				if (album.Equals(reply["album.name." + i]))
					return true;
			return doNewAlbum(parent, album, title, description);
		}

		/// <summary>Shows the album's properties, one name=value a line.</summary>
		public bool doAlbumProperties(string album)
		{
			Hashtable reply = send("album-properties", new string[] { "set_albumName", album }, null, null);
			if (reply == null)
				return false;
			foreach (string name in new string[] { "title", "summary", "parent", "item_count" })
				Console.WriteLine(name + "=" + reply[name]);
			return true;
		}

		/// <summary>
		/// Posts one command (multipart when a file goes along) and reads the name=value reply.
		/// Prints the site's status text; returns null unless the status is 0 (success).
		/// </summary>
		private Hashtable send(string cmd, string[] fields, string fileField, FileInfo file)
		{
			string boundary = "----GalleryClient" + Guid.NewGuid().ToString("N");
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(mUrl);
			request.Method = "POST";
			request.CookieContainer = mCookies;
			request.ContentType = "multipart/form-data; boundary=" + boundary;

			MemoryStream body = new MemoryStream();
			write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"cmd\"\r\n\r\n" + cmd + "\r\n");
			write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"protocol_version\"\r\n\r\n2.0\r\n");
			for (int i = 0; i < fields.Length; i += 2)
				write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fields[i] + "\"\r\n\r\n" + fields[i + 1] + "\r\n");
			if (file != null)
			{
				write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fileField + "\"; filename=\"" + file.Name
					+ "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
				byte[] data = File.ReadAllBytes(file.FullName);
				body.Write(data, 0, data.Length);
				write(body, "\r\n");
			}
			write(body, "--" + boundary + "--\r\n");

			request.ContentLength = body.Length;
			using (Stream output = request.GetRequestStream())
				body.WriteTo(output);

			Hashtable reply = new Hashtable();
			using (WebResponse response = request.GetResponse())
			using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					int eq = line.IndexOf('=');
					if (eq > 0)
						reply[line.Substring(0, eq)] = line.Substring(eq + 1);
				}
			}
			Console.WriteLine(cmd + ": " + reply["status_text"]);
			return "0".Equals(reply["status"]) ? reply : null;
		}

		private static void write(Stream stream, string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
		}
	}
}
