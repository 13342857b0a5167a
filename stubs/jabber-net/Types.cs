// Stand-in for jabber-net's delegates, JID and stanza types (the library is served by no registry), written
// from the one caller, 030 XmppClient.cs. Stanzas are kept as the XML elements read from the stream.
using System;
using System.Xml;

namespace bedrock
{
    public delegate void ObjectHandler(object sender);
    public delegate void ExceptionHandler(object sender, Exception ex);
    public delegate void TextHandler(object sender, string txt);
}

namespace jabber
{
    /// <summary>An XMPP address user@server/resource.</summary>
    public class JID
    {
        public JID(string user, string server, string resource)
        {
            User = user;
            Server = server;
            Resource = resource;
        }

        public string User { get; private set; }
        public string Server { get; private set; }
        public string Resource { get; private set; }

        public override string ToString()
        {
            string s = String.IsNullOrEmpty(User) ? Server : User + "@" + Server;
            return String.IsNullOrEmpty(Resource) ? s : s + "/" + Resource;
        }
    }
}

namespace jabber.protocol
{
    /// <summary>A stanza received from the server.</summary>
    public class Element
    {
        public Element(XmlElement xml) { Xml = xml; }

        public XmlElement Xml { get; private set; }

        public string OuterXml { get { return Xml.OuterXml; } }
    }
}

namespace jabber.protocol.client
{
    public enum IQType { get, set, result, error }

    public class Message : jabber.protocol.Element
    {
        public Message(XmlElement xml) : base(xml) { }
    }

    public class IQ : jabber.protocol.Element
    {
        public IQ(XmlElement xml) : base(xml) { }

        public IQType Type
        {
            get { return (IQType)Enum.Parse(typeof(IQType), Xml.GetAttribute("type")); }
        }

        /// <summary>The error child of an error reply, else null.</summary>
        public XmlElement Error { get { return Xml["error"]; } }
    }
}

namespace jabber.protocol.iq
{
    /// <summary>The jabber:iq:register query a server answers with its registration fields.</summary>
    public class Register : jabber.protocol.Element
    {
        public Register(XmlElement xml) : base(xml) { }
    }
}
