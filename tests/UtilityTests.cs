using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Galvilix.Utility;
using Xunit;

namespace Gartelix.Tests
{
    /// <summary>
    /// The jobs of Galvilix.Utility, through its own classes; the web ones against the stand-in of the
    /// product's web services on 127.0.0.1:8750 (the address config/BackMeUp.xml names).
    /// </summary>
    public class UtilityTests
    {
        const string Web = "http://127.0.0.1:8750/";

        static string Post(string path, string form)
        {
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                return client.UploadString(Web + path, form);
            }
        }

        [Fact]
        public void CheckForUpdatesFindsTheNewerReleaseOfTheBuild()
        {
            Version installed = new Version(VersionInfo.GetBuildVersion());
            Version newer = new Version(installed.Major, installed.Minor, installed.Build + 1, 0);
            Post("update/release", "build_type=" + VersionInfo.GetBuildType() + "&number=" + newer + "&description=Fixes&url=" + Uri.EscapeDataString(Web + "download"));

            UpdateManager manager = new UpdateManager();
            Assert.True(manager.HasUpdates());
            Assert.Equal(newer, manager.UpdateVersion.Version);
            Assert.Equal(Web + "download", manager.UpdateVersion.URL);
        }

        [Fact]
        public void ErrorReportAndFeedbackReachTheTracker()
        {
            ErrorReport report;
            try
            {
                throw new InvalidOperationException("disk went away");
            }
            catch (Exception e)
            {
                report = new ErrorReport(e);
            }
            report.PostUrl = System.Configuration.ConfigurationManager.AppSettings["ErrorReportURL"];
            report.UserDescription = "Crash " + Guid.NewGuid();
            report.Submit();

            FeedbackForm form = new FeedbackForm();
            ErrorReport feedback = form.Report;
            feedback.UserDescription = "Feedback " + Guid.NewGuid();
            feedback.ProblemDescription = "More colours, please";
            feedback.Submit();
            form.Dispose();

            string cases = new WebClient().DownloadString(Web + "errors/cases");
            Assert.Contains(report.UserDescription, cases);
            Assert.Contains("disk went away", cases);
            Assert.Contains(feedback.UserDescription, cases);
            Assert.Contains("More colours, please", cases);
        }

        [Fact]
        public void TrialIsCreatedReadAndExpires()
        {
            string key = @"Software\Gartelix\Tests\" + Guid.NewGuid().ToString("N");
            Assert.True(TimeBomb.Expired(key));

            Assert.True(TimeBomb.CreateRegistryTimeBomb(key, 30));
            Assert.True(TimeBomb.IsTimeBombExist(key));
            Assert.False(TimeBomb.Expired(key));
            Assert.Equal(DateTime.Now.AddDays(30).Date, TimeBomb.DecryptKey(key));

            Assert.True(TimeBomb.CreateRegistryTimeBomb(key, -1));
            Assert.True(TimeBomb.Expired(key));
        }

        [Fact]
        public void RegistrationIsRefusedAndPurchaseIsUnpaid()
        {
            ExternalDeviceProperties[] drives = { new DalvetiaExternalDeviceProperties("ExternalHardDrive", "E", "Backup", 1000, "1234", "0BC2", "SN1") };
            Assert.False(AutoRegisterManager.RegisterProduct("sgm", Branding.NameType.ProductName, false, drives, null, "0"));
            Assert.Equal(string.Empty, ConfigManager.Instance.ProductKey);
            // Updating the registered drives asks the registration server, which refuses too.
            Assert.False(AutoRegisterManager.UpdateProductRegistration("sgm", Branding.NameType.ProductName, false, drives));

            RegisterExternalDevice online = new GartelixOnlineAutoRegister("gartelix");
            Assert.False(online.RegisterProduct("ann@example.com", "AAAA-BBBB"));
            Assert.NotEqual(string.Empty, online.GetRegisterError());

            Assert.Throws<eSellerateException>(() => eSellerateHelper.Purchase("pub", "es", "", "", "", "", "", "", "", ""));
            Assert.False(eSellerateHelper.ValidateSerialNumber("AAAA-BBBB", "", "", "key"));
        }

        [Fact]
        public void DetectsDrivesAndNetworkStorage()
        {
            string dir = Tools.NewTempDir();
            MDriveInfo drive = new MDriveInfo(dir);
            Assert.NotEqual(MDriveInfo.DeviceType.DRIVE_NO_ROOT, drive.DriveType);
            Assert.True(drive.Capacity > 0 && drive.FreeSpace > 0);

            // A network storage device that answers the SSDP search (appSettings SsdpEndPoint).
            using (UpnpDevice nas = new UpnpDevice("urn:schemas-upnp-org:device:NetworkStorageDevice:1", "StoreMax 2"))
            {
                DetectZentaVelExternalDevice detect = new DetectZentaVelExternalDevice(Branding.NameType.ProductName, false);
                Assert.True(detect.IsConnected());
                ExternalDeviceProperties found = Array.Find(detect.GetDevicePaths(), d => d.DeviceType == "NasDevice");
                Assert.NotNull(found);
                Assert.Equal("StoreMax 2", found.ModelName);
            }
        }

        [Fact]
        public void TagsPhotosInTheTagDatabase()
        {
            string dir = Tools.NewTempDir();
            string photo = Path.Combine(dir, "beach.jpg");
            using (Bitmap bitmap = new Bitmap(8, 8))
                bitmap.Save(photo, ImageFormat.Jpeg);
            Assert.True(TagEmbedder.WriteKeywordJPEG(photo, "Beach"));
            Assert.Equal("Beach", TagEmbedder.ReadKeywordsJPEG(photo));

            TaggingDB.Instance.DbPath = Path.Combine(dir, "tags.db3");
            TaggingDB.Instance.initializeDb();
            TaggingDBHelper.InsertTag(photo);
            // The tag database keeps paths in lower case, as Windows compares them.
            Assert.Contains(photo, TaggingDB.Instance.GetTaggedFiles("Beach", "Keywords"), StringComparer.OrdinalIgnoreCase);
            Assert.True(TaggingHelper.FileTagExistence(photo, "Beach", "Keywords"));
        }

        static FSTally2Collection Tally(FSTally2 tally, string dir)
        {
            FSTally2Command command = new FSTally2Command(null, tally, new[] { dir }, true, false, null, (PathSpec[])null);
            command.TallyForCollection = true;
            FSTally2Collection last = null;
            command.NotifyCollection += delegate (object sender, FSTally2Command.Tally2CollectionProgressEventArgs args) { last = args.TallyCollection; };
            command.Start();
            Assert.True(command.WaitUntilDone());
            return last;
        }

        [Fact]
        public void TalliesAFoldersSizeAndFileTypes()
        {
            string dir = Tools.NewTempDir();
            File.WriteAllText(Path.Combine(dir, "a.txt"), "12345");
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            File.WriteAllText(Path.Combine(dir, "sub", "b.txt"), "123");
            File.WriteAllText(Path.Combine(dir, "sub", "c.jpg"), "1234567");

            // One FSTally2 for every count, as the configuration wizard keeps it.
            FSTally2 tally = new FSTally2();
            FSTally2Collection last = Tally(tally, dir);
            Assert.Equal(3, last.Total.TotalFiles);
            Assert.Equal(15, last.Total.TotalBytes);
            Assert.Equal(2, ((FSTally2Info)last.TallyInformation[".txt"]).TotalFiles);
            Assert.Equal(7, ((FSTally2Info)last.TallyInformation[".jpg"]).TotalBytes);

            // A file added a moment later (after the count's time), then counted again: each file once.
            Thread.Sleep(1000);
            File.WriteAllText(Path.Combine(dir, "sub", "d.txt"), "12");
            last = Tally(tally, dir);
            Assert.Equal(4, last.Total.TotalFiles);
            Assert.Equal(17, last.Total.TotalBytes);
            Assert.Equal(3, ((FSTally2Info)last.TallyInformation[".txt"]).TotalFiles);

            // The file-type scan leaves out a folder of its exclusion list.
            System.Collections.Specialized.StringDictionary types = new System.Collections.Specialized.StringDictionary();
            types[".txt"] = "Text";
            System.Collections.Specialized.StringDictionary excluded = new System.Collections.Specialized.StringDictionary();
            excluded[Path.Combine(dir, "sub")] = "sub";
            Assert.Equal(1, ((FileTypeScanner.TallyInfo)FileTypeScanner.TallyFiles(new[] { dir }, excluded, types, null)[".txt"]).Count);
        }

        [Fact]
        public void NetworkLogonNamesAServerGivenWithoutAFolder()
        {
            using (NetworkLogon logon = new NetworkLogon(@"\\nas"))
                Assert.Equal(@"\\nas\", Tools.Field<string>(logon, "mNetworkPath"));
        }

        [Fact]
        public void ZipsAndBzip2sWithKompressor()
        {
            string file = Path.Combine(Tools.NewTempDir(), "data.txt");
            File.WriteAllText(file, new string('x', 10000));

            string bz = Kompressor.CompressFile(file);
            Assert.True(new FileInfo(bz).Length < 1000);
            Assert.Equal(File.ReadAllText(file), File.ReadAllText(Kompressor.DecompressFile(bz)));

            string zip = Kompressor.CompressFile(file, "ZIP");
            using (ICSharpCode.SharpZipLib.Zip.ZipFile archive = new ICSharpCode.SharpZipLib.Zip.ZipFile(zip))
                Assert.Equal(10000, archive[0].Size);
        }

        [Fact]
        public void LogWatcherShowsWhatTheLogGets()
        {
            string name = "UtilityTests-" + Guid.NewGuid().ToString("N") + ".log";
            DBG.AddListener(name);
            DBG.ERROR("first line");
            string log = Path.Combine(ConfigManager.Instance.LogDir, RollingTextWriterTraceListener.CurrentLogFileName(name, DateTime.Now));
            using (LogWatcherDlg dialog = new LogWatcherDlg(log))
            {
                dialog.Show();
                DBG.WARNING("second line");
                TextBox text = (TextBox)typeof(LogWatcherDlg).GetField("tailFileContentsTextbox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
                for (int i = 0; i < 50 && !text.Text.Contains("second line"); i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(100);
                }
                Assert.Contains("first line", text.Text);
                Assert.Contains("second line", text.Text);
                dialog.Close();
            }
        }

        [Fact]
        public void UserSettingsFallBackToTheMachineSettings()
        {
            string key = "Key" + Guid.NewGuid().ToString("N");
            ConfigManager config = ConfigManager.Instance;
            Assert.Equal("http://127.0.0.1:8750/update", config.GetSettingStr(ConfigManager.ConfigFile.UserPrefs, "Update", "URL", null));
            Assert.Equal("none", config.GetSettingStr(ConfigManager.ConfigFile.User, "Behavior", key, "none"));

            config.SaveSettingStr(ConfigManager.ConfigFile.User, "Behavior", key, "True");
            Assert.Equal("True", config.GetSettingStr(ConfigManager.ConfigFile.Settings, "Behavior", key, "none"));
            Assert.Equal("none", config.GetSettingStr(ConfigManager.ConfigFile.BackMeUpXML, "Behavior", key, "none"));
            config.DeleteKey(ConfigManager.ConfigFile.User, "Behavior", key);
            Assert.Equal("none", config.GetSettingStr(ConfigManager.ConfigFile.User, "Behavior", key, "none"));
        }

        [Fact]
        public void PlanKeyOpensOnlyWithItsPassword()
        {
            byte[] planKey = Encoding.ASCII.GetBytes("plan-key-0001");
            byte[] key, salt;
            Encryptor.GetEncryptionKeyAndSalt("right password", out key, out salt);
            string hex = BitConverter.ToString(Encryptor.EncryptBytes(planKey, key)).Replace("-", "");

            Assert.Equal(planKey, Encryptor.DecryptKey(hex, "right password"));
            Assert.Null(Encryptor.DecryptKey(hex, "wrong password"));
        }

        [Fact]
        public void PathSpecMatchesItsFolderButNotItsExceptions()
        {
            PathSpec spec = new PathSpec(@"C:\Data", true, string.Empty, new string[0], new[] { @"C:\Data\Temp" });
            Assert.True(spec.MatchesPath(@"c:\data\photos\a.jpg"));
            Assert.False(spec.MatchesPath(@"C:\Data\Temp\a.tmp"));
            Assert.False(spec.MatchesPath(@"C:\DataOld\a.txt"));
            Assert.False(new PathSpec(@"C:\Data", false).MatchesPath(@"C:\Data\photos\a.jpg"));
        }

        [Fact]
        public void ShareFeedClientSubscribesAndGetsTheNews()
        {
            using (XmppPeer peer = new XmppPeer("ann", "secret", XmppPeer.TrustedCertificate()))
            using (XMPPClient client = new XMPPClient("share.test", "127.0.0.1:" + peer.Port, "ann", "secret"))
            {
                ShareFeed received = null;
                client.ShareFeedNotifier += delegate (ShareFeed feed) { received = feed; };
                client.AddToFilterList(new ShareFeedFilter("bob", "Trips"));
                Assert.True(client.Connect());

                client.SubscribeShareFeedByShareTopic("bob/Trips");
                peer.Send("<message from='pubsub.share.test' to='ann@share.test'><event xmlns='http://jabber.org/protocol/pubsub#event'><items node='bob/Trips'><item><share_news><params>"
                    + "<param name='share_owner'>bob</param><param name='share_name'>Trips</param><param name='news_text'>Bob added 3 photos</param>"
                    + "<param name='timestamp'>" + (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds + "</param></params></share_news></item></items></event></message>");
                for (int i = 0; i < 50 && received == null; i++)
                    Thread.Sleep(100);

                Assert.Contains("<subscribe node=\"bob/Trips\" jid=\"ann@share.test\"", peer.Received);
                Assert.NotNull(received);
                Assert.Equal("Bob added 3 photos", received.NewsText);
            }

            // A server that offers no TLS gets no password
            using (XmppPeer peer = new XmppPeer("ann", "secret", null))
            using (XMPPClient client = new XMPPClient("share.test", "127.0.0.1:" + peer.Port, "ann", "secret"))
            {
                Assert.False(client.Connect());
                Assert.DoesNotContain("<auth", peer.Received);
            }
        }

        /// <summary>
        /// The XMPP server of the share feeds, as far as the client uses it: STARTTLS when it has a
        /// certificate, SASL PLAIN sign-in of one user, resource binding, its own presence back, and
        /// messages the test sends.
        /// </summary>
        sealed class XmppPeer : IDisposable
        {
            readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            readonly string auth;
            readonly X509Certificate2 certificate;
            Stream stream;
            readonly StringBuilder received = new StringBuilder();

            public XmppPeer(string user, string password, X509Certificate2 certificate)
            {
                auth = Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + user + "\0" + password));
                this.certificate = certificate;
                listener.Start();
                new Thread(Run) { IsBackground = true }.Start();
            }

            public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

            /// <summary>A certificate of share.test made with openssl, trusted for this user as cert-sync trusts one.</summary>
            public static X509Certificate2 TrustedCertificate()
            {
                string dir = Tools.NewTempDir();
                foreach (string command in new[] { "openssl req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=share.test -addext subjectAltName=DNS:share.test -keyout key.pem -out cert.pem",
                    "openssl pkcs12 -export -legacy -passout pass: -inkey key.pem -in cert.pem -out cert.pfx", "cert-sync --user cert.pem" })
                {
                    ProcessStartInfo info = new ProcessStartInfo(command.Split(' ')[0], command.Substring(command.IndexOf(' ') + 1));
                    info.WorkingDirectory = dir;
                    info.UseShellExecute = false;
                    info.RedirectStandardOutput = true;
                    using (Process process = Process.Start(info))
                    {
                        process.StandardOutput.ReadToEnd();
                        process.WaitForExit();
                    }
                }
                return new X509Certificate2(Path.Combine(dir, "cert.pfx"), string.Empty);
            }

            public string Received { get { lock (received) return received.ToString(); } }

            public void Send(string xml)
            {
                byte[] data = Encoding.UTF8.GetBytes(xml);
                stream.Write(data, 0, data.Length);
            }

            const string Header = "<?xml version='1.0'?><stream:stream xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams' id='s1' from='share.test' version='1.0'>";

            void Run()
            {
                try
                {
                    stream = listener.AcceptTcpClient().GetStream();
                    byte[] buffer = new byte[8192];
                    int handled = 0;
                    while (true)
                    {
                        int n = stream.Read(buffer, 0, buffer.Length);
                        if (n <= 0)
                            return;
                        string text;
                        lock (received)
                            text = received.Append(Encoding.UTF8.GetString(buffer, 0, n)).ToString();
                        string fresh = text.Substring(handled);
                        if (fresh.Contains("<starttls"))
                        {
                            Send("<proceed xmlns='urn:ietf:params:xml:ns:xmpp-tls'/>");
                            SslStream tls = new SslStream(stream);
                            tls.AuthenticateAsServer(certificate);
                            stream = tls;
                        }
                        else if (fresh.Contains("<stream:stream") && !text.Contains("<auth"))
                            Send(Header + "<stream:features>" + (certificate != null && !(stream is SslStream) ? "<starttls xmlns='urn:ietf:params:xml:ns:xmpp-tls'/>" : "")
                                + "<mechanisms xmlns='urn:ietf:params:xml:ns:xmpp-sasl'><mechanism>PLAIN</mechanism></mechanisms></stream:features>");
                        else if (fresh.Contains("</auth>"))
                            Send(fresh.Contains(">" + auth + "<") ? "<success xmlns='urn:ietf:params:xml:ns:xmpp-sasl'/>" : "<failure xmlns='urn:ietf:params:xml:ns:xmpp-sasl'><not-authorized/></failure>");
                        else if (fresh.Contains("<stream:stream"))
                            Send(Header + "<stream:features><bind xmlns='urn:ietf:params:xml:ns:xmpp-bind'/></stream:features>");
                        else if (fresh.Contains("id='bind'"))
                            Send("<iq type='result' id='bind'><bind xmlns='urn:ietf:params:xml:ns:xmpp-bind'><jid>ann@share.test/client</jid></bind></iq>");
                        else if (fresh.Contains("<presence>"))
                            Send("<presence from='ann@share.test/client'><status>online</status></presence>");
                        handled = text.Length;
                    }
                }
                catch (Exception) { }
            }

            public void Dispose()
            {
                listener.Stop();
            }
        }

        /// <summary>
        /// A UPnP device on this machine: answers SSDP searches on the port appSettings SsdpEndPoint
        /// names and serves its description.
        /// </summary>
        sealed class UpnpDevice : IDisposable
        {
            readonly UdpClient ssdp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 19000));
            readonly TcpListener http = new TcpListener(IPAddress.Loopback, 0);
            readonly string description;

            public UpnpDevice(string deviceType, string model)
            {
                description = "<?xml version=\"1.0\"?><root xmlns=\"urn:schemas-upnp-org:device-1-0\"><device><deviceType>" + deviceType
                    + "</deviceType><manufacturer>Test</manufacturer><modelName>" + model + "</modelName></device></root>";
                http.Start();
                new Thread(Answer) { IsBackground = true }.Start();
                new Thread(Serve) { IsBackground = true }.Start();
            }

            void Answer()
            {
                try
                {
                    while (true)
                    {
                        IPEndPoint from = null;
                        ssdp.Receive(ref from);
                        byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nLOCATION: http://127.0.0.1:" + ((IPEndPoint)http.LocalEndpoint).Port + "/desc.xml\r\n\r\n");
                        ssdp.Send(reply, reply.Length, from);
                    }
                }
                catch (Exception) { }
            }

            void Serve()
            {
                try
                {
                    while (true)
                        using (TcpClient client = http.AcceptTcpClient())
                        using (NetworkStream stream = client.GetStream())
                        {
                            new StreamReader(stream).ReadLine();
                            byte[] body = Encoding.UTF8.GetBytes(description);
                            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/xml\r\nContent-Length: " + body.Length + "\r\n\r\n");
                            stream.Write(head, 0, head.Length);
                            stream.Write(body, 0, body.Length);
                        }
                }
                catch (Exception) { }
            }

            public void Dispose()
            {
                ssdp.Close();
                http.Stop();
            }
        }
    }
}
