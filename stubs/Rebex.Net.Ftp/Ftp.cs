// Stand-in for Rebex FTP's Ftp client (Rebex.Net, a paid library no registry serves), written from its caller
// 028 FTPFileStoreSync.cs: one FTP session (RFC 959) on a control connection, with explicit TLS (AUTH TLS,
// RFC 4217) through SslStream, passive data connections, and modification times through MDTM/MFMT (RFC 3659).
// FtpWebRequest is not used: it keeps no working directory, sends no MFMT and reports no replies line by line.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Rebex.Net
{
    public class Ftp : IDisposable
    {
        private static readonly Regex UnixListLine = new Regex(
            @"^([\-dlbcps])\S*\s+\d+\s+\S+\s+\S+\s+\d+\s+(\w{3})\s+(\d{1,2})\s+(\d{1,2}:\d{2}|\d{4})\s+(.+)$");
        private readonly object mLock = new object();
        private TcpClient mTcp;
        private Stream mControl;
        private TlsParameters mTlsParameters;
        private string mHost;
        private bool mSecured;
        private FtpState mState = FtpState.Disconnected;

        public Ftp()
        {
            Timeout = 60000;
            Passive = true;
        }

        public event FtpTransferProgressEventHandler TransferProgress;
        public event FtpTlsDebugEventHandler TlsDebug;
        public event FtpResponseReadEventHandler ResponseRead;
        public event FtpCommandSentEventHandler CommandSent;
        public event FtpStateChangedEventHandler StateChanged;

        public FtpState State { get { return mState; } }
        /// <summary>Files always go as binary (TYPE I).</summary>
        public FtpTransferType TransferType { get; set; }
        /// <summary>Data connections are always passive (PASV).</summary>
        public bool Passive { get; set; }
        /// <summary>Milliseconds to wait on a connection.</summary>
        public int Timeout { get; set; }
        public int AbortTimeout { get; set; }
        public int KeepAliveDuringTransferInterval { get; set; }
        public TlsDebugLevel TlsDebugLevel { get; set; }
        /// <summary>With FTPS, whether the data connections are encrypted too (PROT P).</summary>
        public bool SecureTransfers { get; set; }
        /// <summary>The secured control connection, or null.</summary>
        public TlsSocket TlsSocket { get; private set; }

        public IAsyncResult BeginConnect(string serverName, int serverPort, TlsParameters parameters, FtpSecurity security,
            AsyncCallback callback, object state)
        {
            Task task = Task.Factory.StartNew(s => Connect(serverName, serverPort, parameters, security), state);
            if (callback != null)
                task.ContinueWith(t => callback(t));
            return task;
        }

        public void EndConnect(IAsyncResult asyncResult)
        {
            try
            {
                ((Task)asyncResult).Wait();
            }
            catch (AggregateException e)
            {
                throw e.InnerException;
            }
        }

        private void Connect(string serverName, int serverPort, TlsParameters parameters, FtpSecurity security)
        {
            lock (mLock)
            {
                mHost = serverName;
                mTlsParameters = parameters ?? new TlsParameters();
                mTcp = new TcpClient();
                try
                {
                    if (!mTcp.ConnectAsync(serverName, serverPort).Wait(Timeout))
                        throw new FtpException("Connection to " + serverName + " timed out", FtpExceptionStatus.TimedOut, null, null);
                }
                catch (AggregateException e)
                {
                    SocketException se = e.InnerException as SocketException;
                    bool unknown = se != null && (se.SocketErrorCode == SocketError.HostNotFound ||
                        se.SocketErrorCode == SocketError.NoData || se.SocketErrorCode == SocketError.TryAgain);
                    throw new FtpException(e.InnerException.Message,
                        unknown ? FtpExceptionStatus.HostNotFound : FtpExceptionStatus.ConnectFailed, null, e.InnerException);
                }
                mTcp.ReceiveTimeout = mTcp.SendTimeout = Timeout;
                mControl = mTcp.GetStream();
                Check(ReadReply());
                if (security == FtpSecurity.Explicit)
                {
                    FtpResponse auth = Send("AUTH TLS");
                    if (auth.Code != 234)
                        throw new FtpException("The server does not support TLS: " + auth.Description,
                            FtpExceptionStatus.NoAuthSupport, auth, null);
                    mControl = Secure(mControl, FtpConnection.Control);
                    mSecured = true;
                }
                SetState(FtpState.Ready);
            }
        }

        public void Login(string userName, string password)
        {
            FtpResponse user = Run("USER " + userName);
            if (user.Code == 331)
                Run("PASS " + password);
            if (mSecured)
            {
                Run("PBSZ 0");
                Run(SecureTransfers ? "PROT P" : "PROT C");
            }
            Run("TYPE I");
        }

        public string GetCurrentDirectory()
        {
            string text = Run("PWD").Description;
            int start = text.IndexOf('"'), end = text.LastIndexOf('"');
            return end > start ? text.Substring(start + 1, end - start - 1).Replace("\"\"", "\"") : text;
        }

        public void ChangeDirectory(string path) { Run("CWD " + path); }
        public void CreateDirectory(string path) { Run("MKD " + path); }
        public void RemoveDirectory(string path) { Run("RMD " + path); }
        public void DeleteFile(string path) { Run("DELE " + path); }

        public void Rename(string fromPath, string toPath)
        {
            lock (mLock)
            {
                Run("RNFR " + fromPath);
                Run("RNTO " + toPath);
            }
        }

        public long GetFileLength(string path)
        {
            return Int64.Parse(Run("SIZE " + path).Description.Trim(), CultureInfo.InvariantCulture);
        }

        /// <summary>The file's modification time, in UTC.</summary>
        public DateTime GetFileDateTime(string path)
        {
            string stamp = Run("MDTM " + path).Description.Trim();
            return DateTime.ParseExact(stamp.Substring(0, 14), "yyyyMMddHHmmss", CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }

        /// <summary>Sets the modification time (MFMT; servers without it take the MDTM form that sets it).</summary>
        public void SetFileDateTime(string path, DateTime time)
        {
            string stamp = time.ToUniversalTime().ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            lock (mLock)
            {
                FtpResponse reply = Send("MFMT " + stamp + " " + path);
                if (reply.Code == 500 || reply.Code == 502)
                    reply = Send("MDTM " + stamp + " " + path);
                Check(reply);
            }
        }

        /// <summary>Lists the current directory.</summary>
        public FtpList GetList()
        {
            FtpList list = new FtpList();
            MemoryStream listing = new MemoryStream();
            Transfer("LIST", listing, false);
            foreach (string line in Encoding.UTF8.GetString(listing.ToArray()).Split('\n'))
            {
                Match m = UnixListLine.Match(line.TrimEnd('\r'));
                if (!m.Success)
                    continue;
                string name = m.Groups[5].Value;
                if (m.Groups[1].Value == "l" && name.Contains(" -> "))
                    name = name.Substring(0, name.IndexOf(" -> "));
                if (name == "." || name == "..")
                    continue;
                list.Add(new FtpItem(name, m.Groups[1].Value == "d", ListTime(m.Groups[2].Value, m.Groups[3].Value, m.Groups[4].Value)));
            }
            return list;
        }

        private static DateTime ListTime(string month, string day, string timeOrYear)
        {
            DateTime now = DateTime.Now;
            bool hasYear = timeOrYear.Length == 4 && timeOrYear.IndexOf(':') < 0;
            string text = String.Format("{0} {1} {2}", month, day, hasYear ? timeOrYear + " 00:00" : now.Year + " " + timeOrYear);
            DateTime time = DateTime.ParseExact(text, "MMM d yyyy H:mm", CultureInfo.InvariantCulture);
            // A listing names no year for the last six months: a date ahead of today is of last year.
            return !hasYear && time > now.AddDays(1) ? time.AddYears(-1) : time;
        }

        public long PutFile(string localPath, string remotePath)
        {
            using (FileStream file = File.OpenRead(localPath))
                return PutFile(file, remotePath);
        }

        public long PutFile(Stream sourceStream, string remotePath)
        {
            return Transfer("STOR " + remotePath, sourceStream, true);
        }

        public long GetFile(string remotePath, string localPath)
        {
            using (FileStream file = File.Create(localPath))
                return GetFile(remotePath, file);
        }

        public long GetFile(string remotePath, Stream outputStream)
        {
            return Transfer("RETR " + remotePath, outputStream, false);
        }

        /// <summary>Sends NOOP; throws InvalidOperationException when there is no session.</summary>
        public void CheckConnectionState()
        {
            if (mState != FtpState.Ready)
                throw new InvalidOperationException("Not connected to the server.");
            Run("NOOP");
        }

        public void Disconnect()
        {
            lock (mLock)
            {
                try
                {
                    if (mState == FtpState.Ready)
                        Send("QUIT");
                }
                finally
                {
                    Close(FtpState.Disconnected);
                }
            }
        }

        public void Dispose()
        {
            Close(FtpState.Disconnected);
        }

        private long Transfer(string command, Stream local, bool upload)
        {
            lock (mLock)
            {
                FtpResponse pasv = Run("PASV");
                Match m = Regex.Match(pasv.Description, @"(\d+),(\d+),(\d+),(\d+),(\d+),(\d+)");
                if (!m.Success)
                    throw new FtpException("Unexpected PASV reply: " + pasv.Raw, FtpExceptionStatus.ProtocolError, pasv, null);
                // The data connection goes to the control connection's host, as servers behind NAT name a wrong address.
                int port = Int32.Parse(m.Groups[5].Value) * 256 + Int32.Parse(m.Groups[6].Value);
                IPAddress host = ((IPEndPoint)mTcp.Client.RemoteEndPoint).Address;
                using (TcpClient data = new TcpClient(host.AddressFamily))
                {
                    IO(() => data.Connect(host, port));
                    data.ReceiveTimeout = data.SendTimeout = Timeout;
                    FtpResponse start = Send(command);
                    if (start.Group != 1)
                        Check(start);
                    long bytes = 0;
                    IO(() =>
                    {
                        Stream stream = data.GetStream();
                        if (mSecured && SecureTransfers)
                            stream = Secure(stream, FtpConnection.Data);
                        Raise(FtpTransferState.Starting, 0);
                        byte[] buffer = new byte[65536];
                        int n;
                        while ((n = (upload ? local : stream).Read(buffer, 0, buffer.Length)) > 0)
                        {
                            (upload ? stream : local).Write(buffer, 0, n);
                            bytes += n;
                            Raise(FtpTransferState.Transferring, bytes);
                        }
                        if (stream is SslStream)
                            stream.Close();
                    });
                    data.Close();
                    Check(ReadReply());
                    Raise(FtpTransferState.Finished, bytes);
                    return bytes;
                }
            }
        }

        private void Raise(FtpTransferState state, long bytes)
        {
            if (TransferProgress != null)
                TransferProgress(this, new FtpTransferProgressEventArgs(state, bytes));
        }

        private Stream Secure(Stream stream, FtpConnection connection)
        {
            TlsParameters p = mTlsParameters;
            string name = String.IsNullOrEmpty(p.CommonName) ? mHost : p.CommonName;
            SslStream ssl = new SslStream(stream, false,
                (sender, certificate, chain, errors) => p.CertificateVerifier != null
                    ? p.CertificateVerifier.Verify(name, certificate, chain, errors)
                    : errors == SslPolicyErrors.None,
                (sender, target, local, remote, issuers) => p.CertificateRequestHandler != null
                    ? p.CertificateRequestHandler.Request(local) : null);
            if (p.Version == TlsVersion.TLS12)
                IO(() => ssl.AuthenticateAsClient(name, null, SslProtocols.Tls12, false));
            else
                IO(() => ssl.AuthenticateAsClient(name));
            if (connection == FtpConnection.Control)
                TlsSocket = new TlsSocket(ssl);
            if (TlsDebug != null)
                TlsDebug(this, new FtpTlsDebugEventArgs(connection));
            return ssl;
        }

        /// <summary>Sends a command and throws FtpException when the server refuses it.</summary>
        private FtpResponse Run(string command)
        {
            lock (mLock)
                return Check(Send(command));
        }

        private static FtpResponse Check(FtpResponse reply)
        {
            if (reply.Code >= 400)
                throw new FtpException(reply.Description, FtpExceptionStatus.ProtocolError, reply, null);
            return reply;
        }

        private FtpResponse Send(string command)
        {
            if (mControl == null)
                throw new InvalidOperationException("Not connected to the server.");
            byte[] bytes = Encoding.UTF8.GetBytes(command + "\r\n");
            IO(() => mControl.Write(bytes, 0, bytes.Length));
            if (CommandSent != null)
                CommandSent(this, new FtpCommandSentEventArgs(command));
            return ReadReply();
        }

        /// <summary>Reads a reply; a multi-line one ("123-" ... "123 ") comes back whole in Raw.</summary>
        private FtpResponse ReadReply()
        {
            string first = ReadLine(), raw = first;
            int code;
            if (first.Length < 3 || !Int32.TryParse(first.Substring(0, 3), out code))
                throw new FtpException("Unexpected reply: " + first, FtpExceptionStatus.ProtocolError, null, null);
            if (first.Length > 3 && first[3] == '-')
            {
                string line;
                do
                {
                    line = ReadLine();
                    raw += "\n" + line;
                } while (!line.StartsWith(first.Substring(0, 3) + " "));
            }
            return new FtpResponse(code, first.Length > 4 ? first.Substring(4) : "", raw);
        }

        private string ReadLine()
        {
            MemoryStream line = new MemoryStream();
            int b = 0;
            while (b != '\n')
            {
                IO(() => b = mControl.ReadByte());
                if (b < 0)
                {
                    Close(FtpState.Disconnected);
                    throw new FtpException("The server closed the connection", FtpExceptionStatus.ConnectionClosed, null, null);
                }
                if (b != '\r' && b != '\n')
                    line.WriteByte((byte)b);
            }
            string text = Encoding.UTF8.GetString(line.ToArray());
            if (ResponseRead != null)
                ResponseRead(this, new FtpResponseReadEventArgs(text));
            return text;
        }

        /// <summary>Runs a socket step; a failure closes the session and comes back as FtpException.</summary>
        private void IO(Action step)
        {
            try
            {
                step();
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is System.Security.Authentication.AuthenticationException)
            {
                SocketException se = (e as SocketException) ?? (e.InnerException as SocketException);
                bool timedOut = se != null && se.SocketErrorCode == SocketError.TimedOut;
                Close(timedOut ? FtpState.Timeout : FtpState.Disconnected);
                throw new FtpException(e.Message, timedOut ? FtpExceptionStatus.TimedOut : FtpExceptionStatus.ConnectionClosed, null, e);
            }
        }

        private void Close(FtpState state)
        {
            if (mTcp != null)
                mTcp.Close();
            mTcp = null;
            mControl = null;
            mSecured = false;
            TlsSocket = null;
            SetState(state);
        }

        private void SetState(FtpState state)
        {
            if (mState == state)
                return;
            mState = state;
            if (StateChanged != null)
                StateChanged(this, new FtpStateChangedEventArgs(state));
        }
    }
}
