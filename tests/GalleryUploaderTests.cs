using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using Xunit;

namespace Gartelix.Tests
{
    /// <summary>
    /// GalleryUploader.exe's commands, each run as its own process against the photo-site stand-in
    /// (stubs/webservices, port GARTELIX_WEB_PORT or 8750), each test with a user of its own.
    /// </summary>
    public class GalleryUploaderTests
    {
        static readonly string BaseUrl = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("GARTELIX_WEB_PORT") ?? "8750") + "/gallery/";
        readonly string user = "u" + Guid.NewGuid().ToString("N");

        public GalleryUploaderTests()
        {
            NameValueCollection form = new NameValueCollection();
            form["uname"] = user;
            form["password"] = "pw";
            new WebClient().UploadValues(BaseUrl + "register", form);
        }

        string Run(params string[] args)
        {
            string line = "\"" + Path.Combine(Tools.BinDir, "GalleryUploader.exe") + "\"";
            foreach (string arg in args)
                line += " \"" + arg + "\"";
            ProcessStartInfo info = new ProcessStartInfo("mono", line);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process p = Process.Start(info))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit(60000);
                return output;
            }
        }

        string Cmd(params string[] args)
        {
            string[] all = new string[args.Length + 3];
            all[0] = user;
            all[1] = "pw";
            all[2] = BaseUrl;
            args.CopyTo(all, 3);
            return Run(all);
        }

        [Fact]
        public void FetchAlbumsListsTheAlbums()
        {
            Cmd("new-album", "", "trips", "Trips", "");
            Cmd("new-album", "trips", "rome", "Rome 2019", "");
            string output = Cmd("fetch-albums");
            Assert.Contains("trips\tTrips\t", output);
            Assert.Contains("rome\tRome 2019\ttrips", output);
        }

        [Fact]
        public void NewAlbumNeedsAnExistingParent()
        {
            Assert.Contains("new-album: New album created", Cmd("new-album", "", "trips", "Trips", "All trips"));
            Assert.Contains("new-album: Create album failed", Cmd("new-album", "nowhere", "rome", "Rome", ""));
        }

        [Fact]
        public void AlbumPropertiesShowsTitleDescriptionAndParent()
        {
            Cmd("new-album", "", "trips", "Trips", "");
            Cmd("new-album", "trips", "rome", "Rome", "Ten days");
            string output = Cmd("album-properties", "rome");
            Assert.Contains("title=Rome\nsummary=Ten days\nparent=trips\nitem_count=0", output);
        }

        [Fact]
        public void AddItemUploadsThePhoto()
        {
            string dir = Tools.NewTempDir();
            File.Copy(Path.Combine(Tools.BinDir, "../art/blank.png"), Path.Combine(dir, "sea.jpg"));
            Cmd("new-album", "", "trips", "Trips", "");
            Assert.Contains("add-item: Add photo successful.", Cmd("add-item", "trips", "Sunset", Path.Combine(dir, "sea.jpg")));
            Assert.Contains("item_count=1", Cmd("album-properties", "trips"));
        }

        [Fact]
        public void UploadDirUploadsJpgAndGifFilesIntoANewAlbumOnly()
        {
            string dir = Tools.NewTempDir();
            foreach (string name in new string[] { "a.jpg", "B.GIF", "c.png" })
                File.Copy(Path.Combine(Tools.BinDir, "../art/blank.png"), Path.Combine(dir, name));
            string output = Cmd("upload-dir", "holiday", dir);
            Assert.Contains("Successfully uploaded file: " + Path.Combine(dir, "a.jpg"), output);
            Assert.Contains("Successfully uploaded file: " + Path.Combine(dir, "B.GIF"), output);
            Assert.Contains("Not uploading file: " + Path.Combine(dir, "c.png"), output);
            Assert.Contains("item_count=2", Cmd("album-properties", "holiday"));
            Assert.Contains("Failed to create top-level album: holiday", Cmd("upload-dir", "holiday", dir));
        }

        [Fact]
        public void WrongPasswordStopsAfterLogin()
        {
            string output = Run(user, "wrong", BaseUrl, "new-album", "", "trips", "Trips", "");
            Assert.Equal("login: Password incorrect.\n", output);
        }

        [Fact]
        public void WrongArgumentCountPrintsUsage()
        {
            Assert.StartsWith("Usage: GalleryUploader.exe", Run(user, "pw", BaseUrl));
            string output = Cmd("add-item", "trips", "Sunset");
            Assert.Contains("login: Login successful.\nUsage: GalleryUploader.exe", output);
        }
    }
}
