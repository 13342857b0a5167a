// Stand-in for the types of Rebex FTP (Rebex.Net, a paid library no registry serves) that 028 FTPFileStoreSync.cs
// uses: states, events, the FTP error with the server's reply, TLS settings. Written from that caller.
using System;
using System.Collections;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace Rebex.Net
{
    public enum FtpState { Disconnected, Ready, Timeout }
    public enum FtpTransferType { Binary }
    public enum FtpSecurity { Unsecure, Explicit }
    public enum FtpConnection { Control, Data }
    public enum FtpTransferState { Starting, Transferring, Finished }
    public enum FtpExceptionStatus { ProtocolError, ConnectFailed, HostNotFound, NoAuthSupport, TimedOut, ConnectionClosed }
    public enum TlsCipherSuite { All, Secure }
    public enum TlsVersion { Any, TLS12 }
    public enum TlsDebugLevel { Debug }
    public enum TlsDebugEventGroup { Alert, Debug, State }
    public enum TlsDebugEventSource { Sent, Received }
    /// <summary>The caller waits for event 200706: a connection has been secured.</summary>
    public enum TlsDebugEventType { Secured = 200706 }

    /// <summary>A reply of the server: the code, the text after it, and the raw lines.</summary>
    public class FtpResponse
    {
        internal FtpResponse(int code, string description, string raw)
        {
            Code = code;
            Description = description;
            Raw = raw;
        }

        public int Code { get; private set; }
        public int Group { get { return Code / 100; } }
        public string Description { get; private set; }
        public string Raw { get; private set; }
        public override string ToString() { return Raw; }
    }

    [Serializable]
    public class FtpException : Exception
    {
        public FtpException(string message, FtpExceptionStatus status, FtpResponse response, Exception inner)
            : base(message, inner)
        {
            Status = status;
            Response = response;
        }

        public FtpExceptionStatus Status { get; private set; }
        /// <summary>The server's refusal, or null when the failure was not a reply (socket, TLS).</summary>
        public FtpResponse Response { get; private set; }
    }

    /// <summary>Decides whether the server's TLS certificate is accepted (the program's own class implements it).</summary>
    public interface ICertificateVerifier
    {
        bool Verify(string commonName, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors);
    }

    /// <summary>Gives the client certificate to show when the server asks for one, or null.</summary>
    public interface ICertificateRequestHandler
    {
        X509Certificate Request(X509CertificateCollection acceptableIssuers);
    }

    public class TlsParameters
    {
        public ICertificateVerifier CertificateVerifier { get; set; }
        public ICertificateRequestHandler CertificateRequestHandler { get; set; }
        /// <summary>The name the certificate must carry (the server name by default).</summary>
        public string CommonName { get; set; }
        /// <summary>Suites are those the platform's TLS offers; TLS12 allows TLS 1.2 only, Any the platform's versions.</summary>
        public TlsCipherSuite AllowedSuites { get; set; }
        public TlsVersion Version { get; set; }
    }

    public class TlsCipher
    {
        internal TlsCipher(SslStream ssl)
        {
            Protocol = ssl.SslProtocol;
            mText = String.Format("{0} {1} {2}", ssl.CipherAlgorithm, ssl.HashAlgorithm, ssl.KeyExchangeAlgorithm);
        }

        private readonly string mText;
        public SslProtocols Protocol { get; private set; }
        public override string ToString() { return mText; }
    }

    public class TlsSocket
    {
        internal TlsSocket(SslStream ssl) { Cipher = new TlsCipher(ssl); }
        public TlsCipher Cipher { get; private set; }
    }

    /// <summary>One entry of a directory listing.</summary>
    public class FtpItem
    {
        internal FtpItem(string name, bool isDirectory, DateTime modified)
        {
            Name = name;
            IsDirectory = isDirectory;
            Modified = modified;
        }

        public string Name { get; private set; }
        public bool IsDirectory { get; private set; }
        public bool IsFile { get { return !IsDirectory; } }
        public DateTime Modified { get; private set; }
    }

    public class FtpList : IEnumerable
    {
        private readonly ArrayList mItems = new ArrayList();
        internal void Add(FtpItem item) { mItems.Add(item); }
        public int Count { get { return mItems.Count; } }
        public FtpItem this[int index] { get { return (FtpItem)mItems[index]; } }
        public IEnumerator GetEnumerator() { return mItems.GetEnumerator(); }
    }

    public class FtpTransferProgressEventArgs : EventArgs
    {
        internal FtpTransferProgressEventArgs(FtpTransferState state, long bytes) { State = state; BytesTransfered = bytes; }
        public FtpTransferState State { get; private set; }
        public long BytesTransfered { get; private set; }
    }

    public class FtpTlsDebugEventArgs : EventArgs
    {
        internal FtpTlsDebugEventArgs(FtpConnection connection) { Connection = connection; }
        public FtpConnection Connection { get; private set; }
        public TlsDebugEventGroup Group { get { return TlsDebugEventGroup.State; } }
        public TlsDebugEventType Type { get { return TlsDebugEventType.Secured; } }
        public TlsDebugEventSource Source { get { return TlsDebugEventSource.Received; } }
    }

    public class FtpResponseReadEventArgs : EventArgs
    {
        internal FtpResponseReadEventArgs(string response) { Response = response; }
        /// <summary>One line of a reply.</summary>
        public string Response { get; private set; }
    }

    public class FtpCommandSentEventArgs : EventArgs
    {
        internal FtpCommandSentEventArgs(string command) { Command = command; }
        public string Command { get; private set; }
    }

    public class FtpStateChangedEventArgs : EventArgs
    {
        internal FtpStateChangedEventArgs(FtpState newState) { NewState = newState; }
        public FtpState NewState { get; private set; }
    }

    public delegate void FtpTransferProgressEventHandler(object sender, FtpTransferProgressEventArgs e);
    public delegate void FtpTlsDebugEventHandler(object sender, FtpTlsDebugEventArgs e);
    public delegate void FtpResponseReadEventHandler(object sender, FtpResponseReadEventArgs e);
    public delegate void FtpCommandSentEventHandler(object sender, FtpCommandSentEventArgs e);
    public delegate void FtpStateChangedEventHandler(object sender, FtpStateChangedEventArgs e);
}
