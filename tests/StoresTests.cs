using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Galvilix.EvriMex;
using Galvilix.EvriMex.DataAccess;
using Galvilix.BMU.Tools;
using Galvilix.EvriMex.Utility;
using Galvilix.Utility;
using Xunit;

namespace Gartelix.Tests
{
    /// <summary>
    /// An account made on the online-service stand-in (127.0.0.1:8750, stubs/webservices) and
    /// signed in through the product's own sign-in, shared by the store tests.
    /// </summary>
    public class OnlineAccount : IDisposable
    {
        public readonly string UserName = "u" + Guid.NewGuid().ToString("N").Substring(0, 12);
        public const string Password = "secret-pw";
        public readonly OnlineUserRegistrationResponse SignIn;
        readonly string mSignedIn = ConfigManager.Instance.UserName;

        public OnlineAccount()
        {
            SignIn = new OnlineUserRegistration().CreateNewAccount(UserName + "@example.org", UserName, "Ann", "Tester", Password, true, 3);
            ConfigManager.Instance.UserName = UserName;
            using (HttpConnect conn = new HttpConnect())
                conn.ConfigureServerUrls(conn.GetServerUrls());
        }

        /// <summary>The user's sign-in (in the registry) comes back as it was.</summary>
        public void Dispose()
        {
            ConfigManager.Instance.UserName = mSignedIn;
        }
    }

    /// <summary>
    /// The network stores against the servers .ci/run starts on 127.0.0.1: the online backup
    /// service (S3 store), the WebDAV folder (lighttpd :8752), the FTP site (vsftpd :21).
    /// </summary>
    public class StoresTests : IClassFixture<OnlineAccount>
    {
        const string FtpHost = "127.0.0.1";
        const int FtpPort = 21;
        const string FtpUser = "gtxftp";
        const string FtpPassword = "gtxftp-pass";

        readonly OnlineAccount account;
        readonly string dir = Tools.NewTempDir();

        public StoresTests(OnlineAccount account)
        {
            this.account = account;
        }

        string MakeFile(string name, byte[] content)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, content);
            return path;
        }

        static FileInstance Instance(string path)
        {
            FileInfo info = new FileInfo(path);
            return new FileInstance(path, FileChecksum.Calculate(path), info.Attributes, info.CreationTimeUtc,
                                    info.LastWriteTimeUtc, info.Length, 1);
        }

        static string NewName(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        [Fact]
        public void SignInGivesAnAccessToken()
        {
            Assert.Equal("0", account.SignIn.ErrorCode);
            Assert.False(string.IsNullOrEmpty(ConfigManager.Instance.AccessToken));
        }

        [Fact]
        public void OnlinePlanIsCreatedUpdatedAndRemoved()
        {
            string plan = NewName("plan");
            using (S3HttpFileStore store = new S3HttpFileStore(plan, Guid.NewGuid().ToString(), false, 1))
            {
                Assert.True(store.IsValidJobName(plan));
                store.Initialize(true);
                Assert.False(store.IsValidJobName(plan));
                // The plan keeps its rules online.
                Assert.Contains("<ProcessingRules", new StreamReader(store.GetMetaData(plan)).ReadToEnd());

                store.SetPassword("plan-pw", store.GetInstanceID());
                using (HttpConnect conn = new HttpConnect())
                    Assert.Contains("EncryptionKey", new ResponseParser(conn.GetBackupPlanSummary(plan)).getPlanReadme());

                Assert.True(new LogPlanInformationManager().SendInformation(new IMessageSinkController[0]));

                store.RemoveBackupDestination(plan);
                Assert.True(store.IsValidJobName(plan));
            }
        }

        [Fact]
        public void OnlineStoreBacksUpAndRestoresAFile()
        {
            byte[] content = new byte[200000];
            new Random(7).NextBytes(content);
            string source = MakeFile("report.bin", content);
            FileInstance fi = Instance(source);

            using (S3HttpFileStore store = new S3HttpFileStore(NewName("plan"), Guid.NewGuid().ToString(), false, 1))
            {
                store.Initialize(true);
                Assert.True(store.Connect(string.Empty));
                store.PutInstance(new StoreFileInstance(fi), source, false);
                Assert.Contains(source, store.EnumAllFiles(string.Empty));

                string restored = Path.Combine(dir, "restored.bin");
                store.Restore(source, fi, restored, new ArrayList { string.Empty });
                Assert.Equal(content, File.ReadAllBytes(restored));
            }
        }

        [Fact]
        public void OnlineStoreKeepsThePlanKeyWhenSetPasswordIsRetried()
        {
            string plan = NewName("plan");
            using (DroppingProxy proxy = new DroppingProxy("/backupplan/modify"))
            using (S3HttpFileStore store = new S3HttpFileStore(plan, Guid.NewGuid().ToString(), false, 1))
            {
                store.Initialize(true);
                store.SetPassword("plan-pw", store.GetInstanceID());
                Assert.True(store.Connect(string.Empty, "plan-pw"));
                string key = store.GetEncryptionKey();

                // A new password; the server times out on the first try.
                proxy.Arm();
                store.SetPassword("new-pw", store.GetInstanceID());
                Assert.True(proxy.Dropped);

                Assert.True(store.Connect(string.Empty, "new-pw"));
                Assert.Equal(key, store.GetEncryptionKey());
            }
        }

        [Fact]
        public void OnlineStoreStoresThePlanRulesWhenTheCallIsRetried()
        {
            string plan = NewName("plan");
            using (DroppingProxy proxy = new DroppingProxy("/backupplan/modify"))
            using (S3HttpFileStore store = new S3HttpFileStore(plan, Guid.NewGuid().ToString(), false, 1))
            {
                store.Initialize(true);
                proxy.Arm();
                store.StoreMetaData("EvriMex.ProcessingRules", new MemoryStream(Encoding.UTF8.GetBytes("<ProcessingRules>changed</ProcessingRules>")));
                Assert.True(proxy.Dropped);

                Assert.Equal("<ProcessingRules>changed</ProcessingRules>", new StreamReader(store.GetMetaData(plan)).ReadToEnd());
            }
        }

        [Fact]
        public void OnlineStoreRestoresNoEncryptedFileWithAWrongKey()
        {
            string source = MakeFile("secret.txt", Encoding.UTF8.GetBytes("only for the right key"));
            FileInstance fi = Instance(source);
            string encrypted = Path.Combine(dir, "secret.enc");
            FileUtilities.Encrypt(source, encrypted, "right-key");

            using (S3HttpFileStore store = new S3HttpFileStore(NewName("plan"), Guid.NewGuid().ToString(), true, 1))
            {
                store.Initialize(true);
                Assert.True(store.Connect(string.Empty));
                store.PutInstance(new StoreFileInstance(fi), encrypted, true);

                string restored = Path.Combine(dir, "secret-restored.txt");
                Assert.Throws<Galvilix.EvriMex.Providers.RestoreException>(() => store.Restore(source, fi, restored, new ArrayList { "wrong-key" }));
                Assert.False(File.Exists(restored));
            }
        }

        [Fact]
        public void OnlineStoreDeletesTheOldestVersion()
        {
            string source = Path.Combine(dir, "notes.txt");
            File.WriteAllText(source, "one");

            using (S3HttpFileStore store = new S3HttpFileStore(NewName("plan"), Guid.NewGuid().ToString(), false, 1))
            {
                store.Initialize(true);
                Assert.True(store.Connect(string.Empty));
                store.PutInstance(new StoreFileInstance(Instance(source)), source, false);
                File.WriteAllText(source, "two, longer");
                File.SetLastWriteTimeUtc(source, DateTime.UtcNow.AddMinutes(1));
                store.PutInstance(new StoreFileInstance(Instance(source)), source, false, true, true);
                Assert.Equal(2, store.EnumInstances(source).Length);

                Assert.Equal(3, store.DeleteOldestInstance(source, 1).Length);
                Assert.Equal(11, Assert.Single(store.EnumInstances(source)).Length);
            }
        }

        [Fact]
        public void OnlineStoreListingEndsWhenTheServerRefusesIt()
        {
            // A server that counts a file in the plan, then refuses to list the plan's files.
            TcpListener server = Serve(request => request.Contains("/backupplan/summary") ? "{\"stat\":\"ok\",\"total_count\":\"1\"}"
                : "{\"stat\":\"fail\",\"code\":\"311\",\"msg\":\"No such backup plan\"}");

            // The service's address setting points at that server while the store is made.
            string serverUrl = AutoShareSettingsManager.Instance.ServerUrl;
            ConfigManager.Instance.SaveSettingStr(ConfigManager.ConfigFile.BackMeUpXML, "AutoShare", "ServerUrl", "http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/api");
            S3HttpFileStore store;
            try
            {
                store = new S3HttpFileStore(NewName("plan"), Guid.NewGuid().ToString(), false, 1);
            }
            finally
            {
                ConfigManager.Instance.SaveSettingStr(ConfigManager.ConfigFile.BackMeUpXML, "AutoShare", "ServerUrl", serverUrl);
            }
            using (store)
            {
                string[] files = null;
                Thread listing = new Thread(() => files = store.EnumAllFiles(string.Empty));
                listing.Start();
                try
                {
                    Assert.True(listing.Join(TimeSpan.FromSeconds(20)));
                }
                finally
                {
                    server.Stop();
                    listing.Join();
                }
                Assert.Empty(files);
            }
        }

        [Fact]
        public void OnlineStoreRefusesAFileOverTheQuota()
        {
            string source = MakeFile("big.bin", new byte[5000]);
            new WebClient().UploadValues("http://127.0.0.1:8750/api/admin/quota",
                new NameValueCollection { { "user_name", account.UserName }, { "max_storage", "4000" } });
            try
            {
                using (S3HttpFileStore store = new S3HttpFileStore(NewName("plan"), Guid.NewGuid().ToString(), false, 1))
                {
                    store.Initialize(true);
                    Assert.Throws<OutOfSpaceException>(() => store.PutInstance(new StoreFileInstance(Instance(source)), source, false));
                }
            }
            finally
            {
                new WebClient().UploadValues("http://127.0.0.1:8750/api/admin/quota",
                    new NameValueCollection { { "user_name", account.UserName }, { "max_storage", "2147483648" } });
            }
        }

        [Fact]
        public void ServerDownIsTheRemoteServerNotAvailable()
        {
            using (HttpConnect conn = new HttpConnect("http://127.0.0.1:9/api"))
            {
                WebException ex = Assert.Throws<WebException>(() => conn.GetBackupPlans(false));
                Assert.True(HttpConnect.IsRemoteServerNotAvailable(ex.Message));
                Assert.False(HttpConnect.IsGeneralError(ex.Message));
            }
        }

        [Fact]
        public void WrongPasswordIsRefusedWithItsMessage()
        {
            // A sign-in from scratch: no access token yet.
            string token = ConfigManager.Instance.AccessToken, secret = ConfigManager.Instance.AccessTokenSecret;
            ConfigManager.Instance.AccessToken = string.Empty;
            ConfigManager.Instance.AccessTokenSecret = string.Empty;
            try
            {
                OnlineUserRegistrationResponse response = new OnlineUserRegistration().VerifyLogin(account.UserName, "not-the-password", 1);
                Assert.Equal("201", response.ErrorCode);
                Assert.Contains("The password is not correct.", response.ErrorMessage);
                Assert.Equal(string.Empty, ConfigManager.Instance.AccessToken);
            }
            finally
            {
                ConfigManager.Instance.AccessToken = token;
                ConfigManager.Instance.AccessTokenSecret = secret;
            }
        }

        [Fact]
        public void SignedInUserSignsInAgain()
        {
            // The fixture's sign-in left its access token stored.
            OnlineUserRegistration registration = new OnlineUserRegistration();
            OnlineUserRegistrationResponse response = registration.VerifyLogin(account.UserName, OnlineAccount.Password, 1);
            Assert.Equal("0", response.ErrorCode);
            Assert.Equal("0", registration.AuthorizeAccount(account.UserName, OnlineAccount.Password, response.RequestToken, response.RequestTokenSecret, 1).ErrorCode);
        }

        [Fact]
        public void StatusPollAsksAnHttpsStatusServer()
        {
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            ManualResetEvent asked = new ManualResetEvent(false);
            new Thread(() =>
            {
                try
                {
                    server.AcceptTcpClient().Close();
                    asked.Set();
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            try
            {
                using (HttpConnect conn = new HttpConnect("https://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/api"))
                    conn.IsOnline();
                Assert.True(asked.WaitOne(5000));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void StatusPollStaysOnItsServerAfterOneFailedPoll()
        {
            const string status = "{\"stat\":\"fail\",\"code\":\"503\",\"message\":\"Transfers are stopped\"}";
            // The first poll gets no answer, the later ones the server's status.
            int polls = 0;
            TcpListener server = Serve(request => polls++ == 0 ? null : status);
            try
            {
                using (HttpConnect conn = new HttpConnect("http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/api"))
                {
                    conn.IsOnline();
                    Assert.Equal(status, conn.IsOnline());
                }
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void WebDavShareStoreUploadsAndRestoresAPicture()
        {
            byte[] png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");
            string source = MakeFile("photo.png", png);
            string share = NewName("share");
            HttpFileStore store = new HttpFileStore(AutoShareSettingsManager.Instance.ServerUrl, account.UserName + "@example.org", share);
            store.PutInstance(Instance(source), source, false);

            // The name HttpFileStore gives the upload in the WebDAV folder.
            string fileId = Encryptor.HashFromString(ConfigManager.Instance.UserName + share + source).ToLower();
            string restored = Path.Combine(dir, "restored.png");
            Assert.True(store.DownloadFile(AutoShareSettingsManager.Instance.ServerUrl + "/1.0/file/download/" + fileId, restored, "photo.png", png.Length, null));
            Assert.Equal(png, File.ReadAllBytes(restored));
        }

        [Fact]
        public void FtpStoreBacksUpAndRestoresAFile()
        {
            string source = MakeFile("notes.txt", System.Text.Encoding.UTF8.GetBytes("kept on the FTP site"));
            FileInstance fi = Instance(source);
            using (FTPFileStore2 store = new FTPFileStore2(FtpHost, FtpPort, FtpUser, FtpPassword, "backups", NewName("pc")))
            {
                store.InitJob("owner-token", string.Empty, string.Empty, false);
                Assert.True(store.Connect("owner-token"));
                store.PutInstance(new StoreFileInstance(fi), source, false);

                using (MemoryStream restored = new MemoryStream())
                {
                    store.GetInstance(fi, restored);
                    Assert.Equal(File.ReadAllBytes(source), restored.ToArray());
                }
            }
        }

        [Fact]
        public void FtpsStoreConnectsOverTls()
        {
            FTPConfigurations config = new FTPConfigurations();
            config.Host = FtpHost;
            config.Port = FtpPort;
            config.UserName = FtpUser;
            config.Password = FtpPassword;
            config.BaseDir = "backups";
            config.UserDir = NewName("pc");
            config.UseFTPS = true;
            using (FTPFileStore2 store = new FTPFileStore2(config, string.Empty))
            {
                store.InitJob("owner-token", string.Empty, string.Empty, false);
                Assert.True(store.Connect("owner-token"));
                Assert.True(store.Ping());
            }
        }

        [Fact]
        public void FtpWrongPasswordIsALoginError()
        {
            using (FTPFileStore2 store = new FTPFileStore2(FtpHost, FtpPort, FtpUser, "wrong", "backups", "pc"))
            {
                LoginException ex = Assert.Throws<LoginException>(() => store.InitJob("owner-token", string.Empty, string.Empty, false));
                Assert.Equal("The user name or password is not correct.", ex.Message);
            }
        }

        [Fact]
        public void FtpSyncCopiesAFolderToTheSiteAndMarksIt()
        {
            string left = Path.Combine(dir, "left");
            Directory.CreateDirectory(left);
            string source = Path.Combine(left, "a.txt");
            File.WriteAllText(source, "left side");
            string right = NewName("sync");

            FTPConfigurations config = new FTPConfigurations();
            config.Host = FtpHost;
            config.Port = FtpPort;
            config.UserName = FtpUser;
            config.Password = FtpPassword;
            config.LeftBaseDir = left;
            config.RightBaseDir = right;
            using (FTPFileStoreSync store = new FTPFileStoreSync(config))
            {
                Assert.True(store.Connect());
                store.ValidateFTP();
                store.CreateDirectory(right, MDriveType.RemoteNetDrive);
                string target = "/" + right + "/a.txt";
                Assert.True(store.CopyFile(source, target, true, true, MDriveType.Fixed, MDriveType.RemoteNetDrive));
                Assert.True(store.ExistsFile(target, MDriveType.RemoteNetDrive));
                Assert.Equal(new FileInfo(source).Length, store.GetFTPFileLength(target));
                Assert.Equal(CompareResult.Identical, store.CompareFile(source, target, MDriveType.RemoteNetDrive));

                string mark = store.CreateRightSyncMarkFile("plan1", "1", "2", false);
                Assert.Equal(mark, store.VerifyRightSyncMarkFile("plan1"));
            }
        }

        /// <summary>
        /// A one-purpose JSON server on 127.0.0.1: answer gives the body for a request line, or null to close the
        /// connection unanswered. The test stops it.
        /// </summary>
        static TcpListener Serve(Func<string, string> answer)
        {
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                        using (TcpClient client = server.AcceptTcpClient())
                        using (NetworkStream stream = client.GetStream())
                        {
                            StreamReader reader = new StreamReader(stream);
                            string body = answer(reader.ReadLine());
                            if (body == null)
                                continue;
                            while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                            byte[] reply = Encoding.UTF8.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: application/json\r\nContent-Length: " + Encoding.UTF8.GetByteCount(body) + "\r\n\r\n" + body);
                            stream.Write(reply, 0, reply.Length);
                        }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return server;
        }

        /// <summary>
        /// The service's address (AutoShare/ServerUrl) points at this proxy while it lives: it passes
        /// the calls on to the service stand-in, but once armed closes the connection of the next call
        /// to the given path unanswered, as a server that times out.
        /// </summary>
        sealed class DroppingProxy : IDisposable
        {
            readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            readonly string path;
            readonly string serverUrl = AutoShareSettingsManager.Instance.ServerUrl;
            int dropped = 1;

            public DroppingProxy(string path)
            {
                this.path = path;
                listener.Start();
                new Thread(Accept) { IsBackground = true }.Start();
                ConfigManager.Instance.SaveSettingStr(ConfigManager.ConfigFile.BackMeUpXML, "AutoShare", "ServerUrl",
                    serverUrl.Replace(":8750", ":" + ((IPEndPoint)listener.LocalEndpoint).Port));
            }

            public bool Dropped { get { return dropped != 0; } }

            public void Arm()
            {
                dropped = 0;
            }

            void Accept()
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        new Thread(() => Serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { }
            }

            // The client asks for no keep-alive: one request a connection, the server closes after its answer.
            void Serve(TcpClient client)
            {
                try
                {
                    using (client)
                    using (NetworkStream stream = client.GetStream())
                    {
                        MemoryStream request = new MemoryStream();
                        while (!Encoding.ASCII.GetString(request.ToArray()).EndsWith("\r\n\r\n"))
                            request.WriteByte((byte)stream.ReadByte());
                        string head = Encoding.ASCII.GetString(request.ToArray());
                        if (head.Substring(0, head.IndexOf('\r')).Contains(path) && Interlocked.Exchange(ref dropped, 1) == 0)
                            return;
                        Match length = Regex.Match(head, @"\r\nContent-Length: *(\d+)", RegexOptions.IgnoreCase);
                        byte[] body = new byte[length.Success ? int.Parse(length.Groups[1].Value) : 0];
                        for (int read = 0; read < body.Length; )
                            read += stream.Read(body, read, body.Length - read);
                        request.Write(body, 0, body.Length);

                        using (TcpClient server = new TcpClient("127.0.0.1", 8750))
                        using (NetworkStream upstream = server.GetStream())
                        {
                            upstream.Write(request.ToArray(), 0, (int)request.Length);
                            upstream.CopyTo(stream);
                        }
                    }
                }
                catch (Exception) { }
            }

            public void Dispose()
            {
                ConfigManager.Instance.SaveSettingStr(ConfigManager.ConfigFile.BackMeUpXML, "AutoShare", "ServerUrl", serverUrl);
                listener.Stop();
            }
        }
    }
}
