// Stand-in for jabber-net's JabberClient (the library is served by no registry), written from the one caller,
// 030 XmppClient.cs: a small XMPP client (RFC 6120/6121) over TCP with STARTTLS, SASL PLAIN, resource
// binding, in-band registration (XEP-0077), raw writes and the events the caller handles.
using System;
using System.Net.Security;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;
using bedrock;
using jabber.connection;
using jabber.protocol.client;
using jabber.protocol.iq;

namespace jabber.client
{
    public delegate void MessageHandler(object sender, Message msg);
    public delegate void IQHandler(object sender, IQ iq);
    public delegate bool RegisterInfoHandler(object sender, Register register);

    public class JabberClient : IDisposable
    {
        private StanzaStream mStream;
        private bool mTls;
        private bool mAuthenticated;
        private bool mSession;
        private volatile bool mClosing;
        private JID mRegistering;

        public JabberClient()
        {
            Port = 5222;
        }

        /// <summary>The host to dial; the Server (domain) when not set.</summary>
        public string NetworkHost { get; set; }
        /// <summary>The XMPP domain.</summary>
        public string Server { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public int Port { get; set; }
        /// <summary>Allows SASL PLAIN on a stream without TLS.</summary>
        public bool PlaintextAuth { get; set; }

        public event StanzaStreamHandler OnConnect;
        public event MessageHandler OnMessage;
        /// <summary>Raised once the session is bound; the client then announces itself online.</summary>
        public event ObjectHandler OnAuthenticate;
        public event ExceptionHandler OnError;
        public event RemoteCertificateValidationCallback OnInvalidCertificate;
        /// <summary>Raised with the text of every element the server sends.</summary>
        public event TextHandler OnReadText;
        public event IQHandler OnRegistered;
        public event RegisterInfoHandler OnRegisterInfo;
        /// <summary>Raised when the server refuses the login, so the handler may register the user first.</summary>
        public event ObjectHandler OnLoginRequired;
        public event ObjectHandler OnDisconnect;

        /// <summary>Dials the server (a failure throws) and reads the stream on a background thread.</summary>
        public void Connect()
        {
            mClosing = false;
            mTls = mAuthenticated = false;
            mStream = new StanzaStream();
            mStream.Open(String.IsNullOrEmpty(NetworkHost) ? Server : NetworkHost, Port);
            if (OnConnect != null)
                OnConnect(this, mStream);
            mStream.Restart(Server);
            Thread reader = new Thread(ReadLoop);
            reader.IsBackground = true;
            reader.Start();
        }

        public void Login()
        {
            if (!mTls && !PlaintextAuth)
            {
                Fail(new InvalidOperationException("The server offers no TLS and plaintext authentication is off"));
                return;
            }
            string plain = Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + User + "\0" + Password));
            Write("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='PLAIN'>" + plain + "</auth>");
        }

        /// <summary>Asks the server for its registration fields; the reply goes to OnRegisterInfo, then OnRegistered.</summary>
        public void Register(JID jid)
        {
            mRegistering = jid;
            Write(String.Format("<iq type='get' id='reg1' to='{0}'><query xmlns='jabber:iq:register'/></iq>",
                SecurityElement.Escape(jid.Server)));
        }

        public void Write(string xml)
        {
            mStream.Write(xml);
        }

        public void Close(bool clean)
        {
            mClosing = true;
            if (mStream == null)
                return;
            try
            {
                if (clean)
                    mStream.Write("</stream:stream>");
            }
            catch (Exception)
            {
            }
            mStream.Close();
        }

        public void Dispose()
        {
            Close(false);
        }

        private void ReadLoop()
        {
            try
            {
                XmlElement el;
                while ((el = mStream.ReadElement()) != null)
                {
                    if (OnReadText != null)
                        OnReadText(this, el.OuterXml);
                    Handle(el);
                }
            }
            catch (Exception ex)
            {
                if (!mClosing)
                    Fail(ex);
            }
            mStream.Close();
            if (OnDisconnect != null)
                OnDisconnect(this);
        }

        private void Handle(XmlElement el)
        {
            switch (el.LocalName)
            {
                case "features":
                    XmlElement tls = el["starttls"];
                    if (tls != null && !mTls && (tls["required"] != null || !PlaintextAuth))
                        Write("<starttls xmlns='urn:ietf:params:xml:ns:xmpp-tls'/>");
                    else if (!mAuthenticated)
                        Login();
                    else
                    {
                        mSession = el["session"] != null;
                        Write("<iq type='set' id='bind'><bind xmlns='urn:ietf:params:xml:ns:xmpp-bind'/></iq>");
                    }
                    break;
                case "proceed":
                    mStream.StartTls(OnInvalidCertificate);
                    mTls = true;
                    mStream.Restart(Server);
                    break;
                case "success":
                    mAuthenticated = true;
                    mStream.Restart(Server);
                    break;
                case "failure":
                    if (OnLoginRequired != null)
                        OnLoginRequired(this);
                    else
                        Fail(new SecurityException("The server refused the login of " + User));
                    break;
                case "message":
                    if (OnMessage != null)
                        OnMessage(this, new Message(el));
                    break;
                case "iq":
                    HandleIQ(new IQ(el));
                    break;
            }
        }

        private void HandleIQ(IQ iq)
        {
            string id = iq.Xml.GetAttribute("id");
            if (iq.Type == IQType.get || iq.Type == IQType.set)
            {
                // A request from the server (ping, disco ...): this client offers no services.
                string from = iq.Xml.GetAttribute("from");
                Write(String.Format("<iq type='error' id='{0}'{1}><error type='cancel'><service-unavailable " +
                    "xmlns='urn:ietf:params:xml:ns:xmpp-stanzas'/></error></iq>", SecurityElement.Escape(id),
                    from == "" ? "" : " to='" + SecurityElement.Escape(from) + "'"));
            }
            else if (id == "bind" && iq.Type == IQType.result && mSession)
                Write("<iq type='set' id='session'><session xmlns='urn:ietf:params:xml:ns:xmpp-session'/></iq>");
            else if (id == "bind" || id == "session")
            {
                if (iq.Type == IQType.error)
                {
                    Fail(new InvalidOperationException("The server refused the session: " + iq.OuterXml));
                    return;
                }
                if (OnAuthenticate != null)
                    OnAuthenticate(this);
                Write("<presence><status>online</status></presence>");
            }
            else if (id == "reg1" && iq.Type == IQType.result)
            {
                if (OnRegisterInfo == null || OnRegisterInfo(this, new Register(iq.Xml["query"])))
                    Write(String.Format("<iq type='set' id='reg2' to='{0}'><query xmlns='jabber:iq:register'>" +
                        "<username>{1}</username><password>{2}</password></query></iq>",
                        SecurityElement.Escape(mRegistering.Server), SecurityElement.Escape(mRegistering.User),
                        SecurityElement.Escape(Password)));
            }
            else if ((id == "reg1" || id == "reg2") && OnRegistered != null)
                OnRegistered(this, iq);
        }

        private void Fail(Exception ex)
        {
            if (OnError != null)
                OnError(this, ex);
        }
    }
}
