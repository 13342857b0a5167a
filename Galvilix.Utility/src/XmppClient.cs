using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using bedrock;
using jabber;
using jabber.client;
using jabber.connection;
using jabber.protocol;
using jabber.protocol.client;
using jabber.protocol.iq;

namespace Galvilix.Utility
{
    public class XMPPClient : IDisposable
    {
        /// <summary>
        /// Default Port
        /// </summary>
        private int mXmppPort = 5222;

        /// <summary>
        /// Stores the Xmpp Domain name
        /// </summary>
        private string mXmppDomain;

        /// <summary>
        /// Stores the Xmpp Server
        /// </summary>
        private string mXmppServer;

        /// <summary>
        /// Stores the Xmpp User name
        /// </summary>
        private string mXmppUser;

        /// <summary>
        /// Stores the Xmpp Password
        /// </summary>
        private string mXmppPass;

        /// <summary>
        /// Stores the Jabber Client
        /// </summary>
        private JabberClient mXmppClient;

        /// <summary>
        /// Used to stroe the Share Feed Filter objects
        /// to perform the Share Feed filtering at the client side
        /// </summary>
        private ArrayList mShareFeedFilterList = new ArrayList();

        /// <summary>
        /// Stores the Feed Shares to which the user has subscribed
        /// </summary>
        private ArrayList mSubscribedShareFeedList = new ArrayList();

        private ShareFeedHandler mShareFeedHandler;

        private ShareUserNewsHandler mShareUserNewsHandler;

        private ShareAccountNewsHandler mShareAccountNewsHandler;

        /// <summary>
        /// Used to check whether the Xmpp client is connected
        /// or not
        /// </summary>
        public bool IsConnected;

        /// <summary>
        /// used to Check Connection failed
        /// </summary>
        private bool IsConnectionFailed;

        /// <summary>
        /// Signalled when the client is authenticated or an error occurs
        /// </summary>
        private static ManualResetEvent done = new ManualResetEvent(false);

        /// <summary>
        /// Share Feed Notifier
        /// </summary>
        public event ShareFeedHandler ShareFeedNotifier
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { mShareFeedHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { mShareFeedHandler -= value; }
        }

        /// <summary>
        /// UserNews Notifier
        /// </summary>
        public event ShareUserNewsHandler ShareUserNewsNotifier
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { mShareUserNewsHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { mShareUserNewsHandler -= value; }
        }

        /// <summary>
        /// AccountNews Notifier
        /// </summary>
        public event ShareAccountNewsHandler ShareAccountNewsNotifier
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { mShareAccountNewsHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { mShareAccountNewsHandler -= value; }
        }

        /// <summary>
        /// Adds new Share Feed filter
        /// </summary>
        /// <param name="filter"></param>
        public void AddToFilterList(ShareFeedFilter filter)
        {
            if (filter != null && !mShareFeedFilterList.Contains(filter))
            {
                mShareFeedFilterList.Add(filter);
            }
        }

        /// <summary>
        /// Removed from the filter list
        /// </summary>
        /// <param name="filter"></param>
        public void RemoveFromFilterList(ShareFeedFilter filter)
        {
            if (filter != null && mShareFeedFilterList.Contains(filter))
            {
                mShareFeedFilterList.Remove(filter);
            }
        }

        /// <summary>
        /// Clear the filter list
        /// </summary>
        public void ClearFilterList()
        {
            mShareFeedFilterList.Clear();
        }

        /// <summary>
        /// Initializes the Xmpp client settings
        /// </summary>
        public XMPPClient(string domain, string server, string user, string pass)
        {
            mXmppDomain = domain;

            if (server.IndexOf(":") != -1)
            {
                string[] tokens = server.Split(':');
                mXmppServer = tokens[0];
                mXmppPort = Convert.ToInt32(tokens[1]);
            }
            else
            {
                mXmppServer = server;
            }

            mXmppUser = user;
            mXmppPass = pass;
        }

        /// <summary>
        /// Connects the Xmpp Client
        /// </summary>
        /// <returns></returns>
        public bool Connect()
        {
            bool retVal = true;
            IsConnected = false;
            IsConnectionFailed = false;
            try
            {
                if (!string.IsNullOrEmpty(mXmppServer))
                {
                    // Perform the intial operation
                    mXmppClient = new JabberClient();

                    // Set the Xmpp server ip
                    mXmppClient.NetworkHost = mXmppServer;

                    // Set the Xmpp server domain
                    mXmppClient.Server = mXmppDomain;

                    // Set the Xmpp user
                    mXmppClient.User = mXmppUser;

                    // Set the Xmpp user password
                    mXmppClient.Password = mXmppPass;

                    // Set the Xmpp port
                    mXmppClient.Port = mXmppPort;

                    // Attach the Event Methods
                    mXmppClient.OnConnect += new StanzaStreamHandler(mXmppClient_OnConnect);

                    // Attach the OnMessage to the client so that handles all incoming messages
                    mXmppClient.OnMessage += new MessageHandler(mXmppClient_OnMessage);

                    // Attach the OnAuthenticate to the client, that gets invoked when the transport stream is authenticated 
                    mXmppClient.OnAuthenticate += new ObjectHandler(mXmppClient_OnAuthenticate);

                    // Attach the OnError event, which gets invoked when an uncaught error is found
                    mXmppClient.OnError += new ExceptionHandler(mXmppClient_OnError);

                    // Attach the OnInvalidCertificate event that gets invoked when validating a ssl certificate
                    mXmppClient.OnInvalidCertificate += new RemoteCertificateValidationCallback(mXmppClient_OnInvalidCertificate);

                    // Attach the OnReadText event that gets invoked for every xml element received on the transport stream
                    mXmppClient.OnReadText += new TextHandler(mXmppClient_OnReadText);

                    // Attach the OnRegistered event that gets invoked when aregistration IQ was sent to the server and finished with a result element
                    mXmppClient.OnRegistered += new IQHandler(mXmppClient_OnRegistered);

                    // Attach the OnLoginRequired event that gets invoked when we are required to do jabber:iq:login authentication
                    mXmppClient.OnLoginRequired += new ObjectHandler(mXmppClient_OnLoginRequired);

                    // Attach the OnDisonnect Method
                    mXmppClient.OnDisconnect += new ObjectHandler(mXmppClient_OnDisconnect);

                    // Attach the OnRegisterInfo Method
                    mXmppClient.OnRegisterInfo += new RegisterInfoHandler(mXmppClient_OnRegisterInfo);

                    // The password is sent only once the stream is encrypted (STARTTLS)
                    mXmppClient.PlaintextAuth = false;

                    // Open up a jabber stream with a server
                    mXmppClient.Connect();

                    // Wait till you got connected       
                    while (IsConnected == false)
                    {
                        Thread.Sleep(100);
                        System.Windows.Forms.Application.DoEvents();
                        DBG.VERBOSE("Waiting for the connection...");
                    }
                }
                else
                {
                    // No Xmpp Server configured
                    retVal = false;
                }
            }
            catch (Exception ex)
            {
                DBG.VERBOSE(ex.Message);
                retVal = false;
            }

            if (IsConnectionFailed == true)
            {
                retVal = false;
                IsConnected = false;
            }

            return retVal;
        }

        /// <summary>
        /// Close the connection
        /// </summary>
        private void Close()
        {
            done.Close();
        }

        /// <summary>
        /// Disonnects the Xmpp client
        /// </summary>
        public void Disconnect()
        {
            try
            {
                if (mXmppClient != null)
                {
                    mXmppClient.Close(true);
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR("Disconnect - " + ex.ToString());
            }
        }

        #region OnDisconnect Member Method

        /// <summary>
        /// Handles the Disconnect Method
        /// </summary>
        /// <param name="sender"></param>
        void mXmppClient_OnDisconnect(object sender)
        {
            try
            {
                if (mXmppClient != null)
                {
                    mXmppClient.OnConnect -= new StanzaStreamHandler(mXmppClient_OnConnect);
                    mXmppClient.OnMessage -= new MessageHandler(mXmppClient_OnMessage);
                    mXmppClient.OnAuthenticate -= new ObjectHandler(mXmppClient_OnAuthenticate);
                    mXmppClient.OnError -= new ExceptionHandler(mXmppClient_OnError);
                    mXmppClient.OnInvalidCertificate -= new RemoteCertificateValidationCallback(mXmppClient_OnInvalidCertificate);
                    mXmppClient.OnReadText -= new TextHandler(mXmppClient_OnReadText);
                    mXmppClient.OnRegistered -= new IQHandler(mXmppClient_OnRegistered);
                    mXmppClient.OnRegisterInfo -= new RegisterInfoHandler(mXmppClient_OnRegisterInfo);
                    mXmppClient.OnLoginRequired -= new ObjectHandler(mXmppClient_OnLoginRequired);
                    mXmppClient.OnDisconnect -= new ObjectHandler(mXmppClient_OnDisconnect);
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR(ex.ToString());
            }

            DBG.INFO("XMPP Client Disconnected");
        }

        #endregion

        #region OnRegisterInfo Member Method (Register Event)

        /// <summary>
        /// Handles the Register Info Event
        /// 
        /// This event gets invoked when a registration IQ was sent to the server and finished with a result element
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        bool mXmppClient_OnRegisterInfo(object sender, Register register)
        {
            DBG.VERBOSE("OnRegisterInfo");
            return true;
        }
        #endregion

        #region OnLoginRequired Member Method
        /// <summary>
        /// Handles the Login Required Event
        /// 
        /// This event gets invoked when we are required to do jabber:iq:login authentication
        /// </summary>
        /// <param name="sender"></param>
        void mXmppClient_OnLoginRequired(object sender)
        {
            DBG.VERBOSE("OnLoginRequired");

            mXmppClient.Register(new JID(mXmppClient.User, mXmppClient.Server, null));
        }

        #endregion

        #region OnRegistered Member Method

        /// <summary>
        /// Handles the On Registered Event
        /// 
        /// This event gets invoked when a registration IQ was sent to the server and finished with a result element.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="iq"></param>
        void mXmppClient_OnRegistered(object sender, IQ iq)
        {
            DBG.VERBOSE("OnRegistered");

            if (iq.Type == IQType.error)
            {
                DBG.INFO("Error: " + iq.Error.OuterXml);
            }
            else if (iq.Type == IQType.result)
            {
                mXmppClient.Login();
            }
        }

        #endregion

        #region On ReadText Method

        /// <summary>
        /// Handles the Read Text Event
        /// 
        /// This event gets invoked for every xml element received on the transport stream
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="txt"></param>
        void mXmppClient_OnReadText(object sender, string txt)
        {
            if (txt == " ")
            {
                return;
            }

            DBG.VERBOSE("OnReadText");
            DBG.VERBOSE("RECV: " + txt);

            // The xmpp server host is unknown
            if (txt.Contains("host-unknown"))
            {
                DBG.INFO("XMPP: Server Not Available");
                IsConnectionFailed = true;
                IsConnected = true;
            }
            // Connects Successfully
            else if (txt.Contains("<status>online</status>"))
            {
                DBG.INFO("XMPP: Connected");
                IsConnected = true;
            }
            // Service Not Available
            else if (txt.Contains("service-unavailable"))
            {
                DBG.INFO("XMPP: Service Not Available");
                IsConnectionFailed = true;
                IsConnected = true;
            }
            // Authorization Failed
            // Server may be wrong that we have given or user may wrong that we have given
            else if (txt.Contains("not-authorized"))
            {
                DBG.INFO("XMPP: Authorization Failed");
                IsConnectionFailed = true;
                IsConnected = true;
            }
        }

        #endregion

        #region On InvalidCertificate Method
        /// <summary>
        /// Handles the Invalid Certificate
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="sslPolicyErrors"></param>
        /// <returns></returns>
        bool mXmppClient_OnInvalidCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            DBG.VERBOSE("OnInvalidCertificate");

            return sslPolicyErrors == SslPolicyErrors.None;
        }

        #endregion

        #region On Error Method
        /// <summary>
        /// Handles the ON Error and handles the exception
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="ex"></param>
        void mXmppClient_OnError(object sender, Exception ex)
        {
            DBG.VERBOSE("OnError");

            if (ex is System.Net.Sockets.SocketException)
            {
                DBG.VERBOSE(ex.ToString());
            }
            else if (ex is System.IO.IOException)
            {
                DBG.VERBOSE(ex.ToString());
            }
            else
            {
                DBG.ERROR(ex.ToString());
            }

            IsConnectionFailed = true;
            IsConnected = true;
            done.Set();
        }

        #endregion

        #region OnAuthenticate Method
        /// <summary>
        /// Handles the OnAuthenticate event
        /// 
        /// This event gets invoked when the transport stream is authenticated
        /// </summary>
        /// <param name="sender"></param>
        void mXmppClient_OnAuthenticate(object sender)
        {
            DBG.VERBOSE("OnAuthenticate");
            done.Set();
        }

        #endregion

        #region SubscribeShareFeedByShareTopic Method
        /// <summary>
        /// Subscribes the Share Feed BY using Share topic
        /// </summary>
        /// <param name="shareTopic"></param>
        public void SubscribeShareFeedByShareTopic(string shareTopic)
        {
            try
            {
                // Construct the Node name
                string raw_xml =
                                                 @"<iq type=""set"" from=""{1}@{0}"" to=""pubsub.{0}"" id=""{3}"">
                                                 <pubsub xmlns=""http://jabber.org/protocol/pubsub"">
                                                 <subscribe node=""{2}"" jid=""{1}@{0}"" />
                                                 </pubsub>
                                                 </iq>";

                string query = string.Format(raw_xml, mXmppDomain, mXmppUser, shareTopic, Guid.NewGuid().ToString());
                mXmppClient.Write(query);

                if (!mSubscribedShareFeedList.Contains(shareTopic))
                {
                    mSubscribedShareFeedList.Add(shareTopic);
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR("SubscribeShareFeedByShareTopic - Exception: " + ex.Message);
            }
        }

        #endregion

        #region UnSubscribeShareFeedByShareTopic Method
        /// <summary>
        /// Unsubscribes the Share Feed using Share Topic
        /// </summary>
        /// <param name="shareTopic"></param>
        public void UnSubscribeShareFeedByShareTopic(string shareTopic)
        {
            try
            {
                //  Construct the Node name
                string raw_xml =
                                            @"<iq type=""set"" from=""{1}@{0}"" to=""pubsub.{0}"" id=""{3}"">
                                                 <pubsub xmlns=""http://jabber.org/protocol/pubsub"">
                                                 <unsubscribe node=""{2}"" jid=""{1}@{0}"" />
                                                 </pubsub>
                                                 </iq>";

                string query = string.Format(raw_xml, mXmppDomain, mXmppUser, shareTopic, Guid.NewGuid().ToString());
                mXmppClient.Write(query);

                if (mSubscribedShareFeedList.Contains(shareTopic))
                {
                    mSubscribedShareFeedList.Remove(shareTopic);
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR("SubscribeShareFeedByShareTopic - Exception: " + ex.Message);
            }
        }

        #endregion

        #region OnMessage Method
        /// <summary>
        /// Handles the New Message Events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="msg"></param>
        void mXmppClient_OnMessage(object sender, Message msg)
        {
            DBG.VERBOSE("OnMessage");
            try
            {
                if (msg.OuterXml.Contains("share_news"))
                {
                    DBG.VERBOSE("MESG: " + msg.OuterXml);
                    // Parse the Share Feeds
                    ShareFeedParser parser = new ShareFeedParser(msg.OuterXml);
                    ArrayList arr = parser.ParseShareFeeds();

                    foreach (ShareFeed feed in arr)
                    {
                        long expiryTime = Convert.ToInt64(feed.TimeStamp);

                        int timeZone = 0;
                        int.TryParse(DateTime.Now.ToString("zz"), out timeZone);

                        DateTime time = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(expiryTime);
                        time = time.AddHours(timeZone);

                        // We need to check whether the date is today or not
                        if (expiryTime > 0 && DateUtility.Instance.GetNumberOfDays(time) == 0)
                        {
                            DBG.VERBOSE("Share Feed News:- " + feed.NewsText);
                            if (feed.NewsText != null && mShareFeedHandler != null)
                            {
                                ShareFeedFilter filter = new ShareFeedFilter(feed.ShareOwner, feed.ShareName);

                                // To avoid the Share Notifications for Made Up Memory Shares
                                if (!feed.ShareName.Contains("Made Up Memories"))
                                {
                                    // If the user's share feeds then fire the ShareFeedNotifier
                                    if (feed.ShareOwner == ConfigManager.Instance.UserName)
                                    {
                                        mShareFeedHandler(feed);
                                    }
                                    else if (mShareFeedFilterList.Count > 0)
                                    {
                                        // Apply the Filter and fires the ShareFeedNotifier for that particular filter
                                        // Share Filter is a combination of ShareOwner and ShareName
                                        if (mShareFeedFilterList.Contains(filter))
                                        {
                                            // Fires the ShareFeedNotifier event with the Share Notifications
                                            mShareFeedHandler(feed);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (msg.OuterXml.Contains("share_content_changed"))
                {
                    // Share Content Status Parsing
                    ShareContentStatusParser contentStatusParser = new ShareContentStatusParser(msg.OuterXml);
                    ShareContentStatus shareContentStatus = contentStatusParser.ParseContentStatus();

                    if (shareContentStatus != null)
                    {
                        // Do Nothing
                    }
                }
                // Parse the User News
                else if (msg.OuterXml.Contains("user_news"))
                {
                    ShareUserNewsParser parser = new ShareUserNewsParser(msg.OuterXml);
                    ShareUserNews news = parser.ParseUserNews();

                    if (news != null)
                    {
                        DBG.VERBOSE("User News:- " + news.NewsText);
                        long expiryTime = Convert.ToInt64(news.TimeStamp);
                        int timeZone = 0;
                        int.TryParse(DateTime.Now.ToString("zz"), out timeZone);
                        DateTime time = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(expiryTime);
                        time = time.AddHours(timeZone);

                        // We need to check whether the date is today or not
                        if (expiryTime > 0 && DateUtility.Instance.GetNumberOfDays(time) == 0 && mShareUserNewsHandler != null)
                        {
                            mShareUserNewsHandler(news);
                        }
                    }
                }
                else if (msg.OuterXml.Contains("account_news"))
                {
                    ShareAccountNewsParser parser = new ShareAccountNewsParser(msg.OuterXml);
                    ShareAccountNews news = parser.ParseAccountNews();

                    if (news != null)
                    {
                        DBG.VERBOSE("User Account News:- " + news.NewsText);
                        long expiryTime = Convert.ToInt64(news.TimeStamp);
                        int timeZone = 0;
                        int.TryParse(DateTime.Now.ToString("zz"), out timeZone);
                        DateTime time = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(expiryTime);
                        time = time.AddHours(timeZone);

                        // We need to check whether the date is today or not
                        if (expiryTime > 0 && DateUtility.Instance.GetNumberOfDays(time) == 0 && mShareAccountNewsHandler != null)
                        {
                            mShareAccountNewsHandler(news);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR(ex.ToString());
            }
        }

        #endregion

        #region OnConnect Methods
        /// <summary>
        /// Handles the Xmpp OnConnect Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="stream"></param>
        void mXmppClient_OnConnect(object sender, StanzaStream stream)
        {
            DBG.INFO("XMPP: Connecting...");
        }

        #endregion

        #region Dispose Methods

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            // Take object out of the finalization queue 
            // to prevent finalization code for this object
            // from executing a second time
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Dispose the Objects
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            DBG.INFO("XMPP: In Dispose Method");

            if (disposing)
            {
                try
                {
                    mXmppClient.Dispose();
                    mXmppClient = null;
                    DBG.INFO("XMPP: Object Disposed");
                }
                catch (Exception ex)
                {
                    DBG.INFO(ex.Message);
                }
            }
        }
        #endregion

        /// <summary>
        /// Destructor
        /// </summary>
        ~XMPPClient()
        {
            Dispose(false);
        }
    }
}
