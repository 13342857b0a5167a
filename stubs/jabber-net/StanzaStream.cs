// Stand-in for jabber-net's stanza stream (the library is served by no registry), written from the one caller,
// 030 XmppClient.cs: the TCP (and TLS) connection to an XMPP server, read as one XML element at a time.
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Xml;

namespace jabber.connection
{
    public delegate void StanzaStreamHandler(object sender, StanzaStream stream);

    public class StanzaStream
    {
        private TcpClient mTcp;
        private Stream mStream;
        private XmlReader mReader;
        private bool mRestart;
        private string mTo;
        private readonly object mWriteLock = new object();
        private readonly XmlDocument mDoc = new XmlDocument();

        internal void Open(string host, int port)
        {
            mTcp = new TcpClient(host, port);
            mStream = mTcp.GetStream();
        }

        /// <summary>Opens a new XML stream to the domain; the next read starts on the server's new stream.</summary>
        internal void Restart(string to)
        {
            mTo = to;
            mRestart = true;
            Write(String.Format("<?xml version='1.0'?><stream:stream to='{0}' xmlns='jabber:client' " +
                "xmlns:stream='http://etherx.jabber.org/streams' version='1.0'>", to));
        }

        internal void StartTls(RemoteCertificateValidationCallback check)
        {
            SslStream ssl = new SslStream(mStream, false, check);
            ssl.AuthenticateAsClient(mTo);
            mStream = ssl;
        }

        internal void Write(string xml)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(xml);
            lock (mWriteLock)
            {
                mStream.Write(bytes, 0, bytes.Length);
                mStream.Flush();
            }
        }

        /// <summary>The next element below the stream element, or null when the server ends the stream.</summary>
        internal XmlElement ReadElement()
        {
            if (mRestart)
            {
                mRestart = false;
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreWhitespace = true;
                settings.DtdProcessing = DtdProcessing.Prohibit;
                mReader = XmlReader.Create(mStream, settings);
                if (!mReader.ReadToFollowing("stream", "http://etherx.jabber.org/streams"))
                    return null;
            }
            // Each stanza is copied node by node and the reader stops on its end tag: reading further
            // would wait for the server's next stanza.
            while (mReader.Read())
            {
                if (mReader.NodeType == XmlNodeType.EndElement && mReader.Depth == 0)
                    return null;
                if (mReader.NodeType != XmlNodeType.Element || mReader.Depth != 1)
                    continue;
                bool empty;
                XmlElement root = NewElement(out empty);
                XmlNode current = root;
                while (!empty && mReader.Read())
                {
                    if (mReader.NodeType == XmlNodeType.Element)
                    {
                        bool childEmpty;
                        XmlElement child = NewElement(out childEmpty);
                        current.AppendChild(child);
                        if (!childEmpty)
                            current = child;
                    }
                    else if (mReader.NodeType == XmlNodeType.EndElement)
                    {
                        if (current == root)
                            break;
                        current = current.ParentNode;
                    }
                    else if (mReader.NodeType == XmlNodeType.Text || mReader.NodeType == XmlNodeType.CDATA)
                    {
                        current.AppendChild(mDoc.CreateTextNode(mReader.Value));
                    }
                }
                return root;
            }
            return null;
        }

        private XmlElement NewElement(out bool empty)
        {
            XmlElement e = mDoc.CreateElement(mReader.Prefix, mReader.LocalName, mReader.NamespaceURI);
            empty = mReader.IsEmptyElement;
            if (mReader.MoveToFirstAttribute())
            {
                do
                {
                    if (mReader.Prefix != "xmlns" && mReader.Name != "xmlns")
                        e.SetAttribute(mReader.LocalName, mReader.NamespaceURI, mReader.Value);
                } while (mReader.MoveToNextAttribute());
                mReader.MoveToElement();
            }
            return e;
        }

        internal void Close()
        {
            if (mTcp != null)
                mTcp.Close();
        }
    }
}
