// Stand-in for Independentsoft.Webdav (a paid WebDAV client no registry serves), written from its callers
// 028 WebDavClient2.cs and WebDavResource.cs: test whether a resource exists, read one property (PROPFIND,
// RFC 4918) and upload a file, whole or from an offset (PUT with Content-Range), reporting progress from a
// background thread. The HTTP work is handed on to HttpWebRequest.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace Independentsoft.Webdav
{
    public class WebdavSession
    {
        public WebdavSession(NetworkCredential credentials) { Credentials = credentials; }
        public NetworkCredential Credentials { get; private set; }
    }

    public class PropertyName
    {
        public PropertyName(string name, string namespaceUri) { Name = name; Namespace = namespaceUri; }
        public string Name { get; private set; }
        public string Namespace { get; private set; }
    }

    public static class DavProperty
    {
        public static readonly PropertyName GetContentLength = new PropertyName("getcontentlength", "DAV:");
    }

    public class Property
    {
        internal Property(PropertyName name, string value) { Name = name; Value = value; }
        public PropertyName Name { get; private set; }
        /// <summary>The property's text, or null when the server has no such property.</summary>
        public string Value { get; private set; }
    }

    /// <summary>The part of a file to upload: bytes from Start up to End (exclusive) of a file of Length bytes.</summary>
    public class ContentRange
    {
        public ContentRange(int start, int end, int length) { Start = start; End = end; Length = length; }
        public int Start { get; private set; }
        public int End { get; private set; }
        public int Length { get; private set; }
    }

    public class ProgressEventArgs : EventArgs
    {
        internal ProgressEventArgs(long progress, bool isComplete, Exception exception)
        {
            Progress = progress;
            IsComplete = isComplete;
            Exception = exception;
        }

        /// <summary>Bytes sent so far by this upload.</summary>
        public long Progress { get; private set; }
        public bool IsComplete { get; private set; }
        /// <summary>Set when the upload failed; no further event follows.</summary>
        public Exception Exception { get; private set; }
    }

    public delegate void UploadProgressEventHandler(object sender, ProgressEventArgs e);

    /// <summary>A running upload.</summary>
    public class FileUpload
    {
        internal HttpWebRequest Request;
        internal volatile bool Aborted;

        public void Abort()
        {
            Aborted = true;
            if (Request != null)
                Request.Abort();
        }
    }

    /// <summary>The connection of the upload in progress; closing its request stream ends that upload.</summary>
    public class WebdavConnection
    {
        internal Stream Upload;

        /// <summary>The running upload's request stream, or an empty stream when none runs.</summary>
        public Stream GetRequestStream()
        {
            return Upload ?? Stream.Null;
        }
    }

    public class Resource
    {
        private readonly WebdavSession mSession;
        private readonly WebdavConnection mConnection = new WebdavConnection();

        public Resource(WebdavSession session) { mSession = session; }

        public event UploadProgressEventHandler UploadProgress;

        public WebdavConnection HttpWebRequest { get { return mConnection; } }

        /// <summary>True when the server has the resource (PROPFIND answers), false on 404.</summary>
        public bool Exists(string url)
        {
            return Propfind(url, DavProperty.GetContentLength) != null;
        }

        public Property GetProperty(string url, PropertyName name)
        {
            XmlDocument answer = Propfind(url, name);
            if (answer == null)
                throw new WebException("No resource at " + url, WebExceptionStatus.ProtocolError);
            XmlNamespaceManager ns = new XmlNamespaceManager(answer.NameTable);
            ns.AddNamespace("d", "DAV:");
            ns.AddNamespace("p", name.Namespace);
            XmlNode value = answer.SelectSingleNode("//d:propstat[contains(d:status, ' 200 ')]/d:prop/p:" + name.Name, ns);
            return new Property(name, value == null ? null : value.InnerText);
        }

        public FileUpload UploadFile(string url, string localPath)
        {
            long length = new FileInfo(localPath).Length;
            return Upload(url, localPath, 0, length, null);
        }

        public FileUpload UploadFile(string url, string localPath, ContentRange range)
        {
            return Upload(url, localPath, range.Start, range.End,
                String.Format("bytes {0}-{1}/{2}", range.Start, range.End - 1, range.Length));
        }

        private FileUpload Upload(string url, string localPath, long start, long end, string contentRange)
        {
            FileUpload upload = new FileUpload();
            HttpWebRequest request = NewRequest(url, "PUT");
            request.ContentLength = end - start;
            request.AllowWriteStreamBuffering = false;
            request.ContentType = "application/octet-stream";
            if (contentRange != null)
                request.Headers["Content-Range"] = contentRange;
            upload.Request = request;
            Thread worker = new Thread(delegate()
            {
                long sent = 0;
                try
                {
                    using (FileStream file = File.OpenRead(localPath))
                    using (Stream body = request.GetRequestStream())
                    {
                        mConnection.Upload = body;
                        file.Seek(start, SeekOrigin.Begin);
                        byte[] buffer = new byte[65536];
                        int n;
                        while (sent < end - start && !upload.Aborted &&
                               (n = file.Read(buffer, 0, (int)Math.Min(buffer.Length, end - start - sent))) > 0)
                        {
                            body.Write(buffer, 0, n);
                            sent += n;
                            Raise(new ProgressEventArgs(sent, false, null));
                        }
                    }
                    using (request.GetResponse())
                    {
                    }
                    Raise(new ProgressEventArgs(sent, true, null));
                }
                catch (Exception e)
                {
                    Raise(new ProgressEventArgs(sent, false, e));
                }
                finally
                {
                    mConnection.Upload = null;
                }
            });
            worker.IsBackground = true;
            worker.Start();
            return upload;
        }

        private void Raise(ProgressEventArgs e)
        {
            if (UploadProgress != null)
                UploadProgress(this, e);
        }

        /// <summary>PROPFIND with depth 0 for one property: the multistatus answer, or null for 404.</summary>
        private XmlDocument Propfind(string url, PropertyName name)
        {
            HttpWebRequest request = NewRequest(url, "PROPFIND");
            request.Headers["Depth"] = "0";
            request.ContentType = "text/xml; charset=utf-8";
            byte[] body = Encoding.UTF8.GetBytes(String.Format(
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><propfind xmlns=\"DAV:\"><prop><{0} xmlns=\"{1}\"/></prop></propfind>",
                name.Name, name.Namespace));
            request.ContentLength = body.Length;
            using (Stream s = request.GetRequestStream())
                s.Write(body, 0, body.Length);
            try
            {
                using (WebResponse response = request.GetResponse())
                using (Stream s = response.GetResponseStream())
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(s);
                    return doc;
                }
            }
            catch (WebException e)
            {
                HttpWebResponse r = e.Response as HttpWebResponse;
                if (r != null && r.StatusCode == HttpStatusCode.NotFound)
                    return null;
                throw;
            }
        }

        /// <summary>A request with the session's credentials, sent at once as Basic so a streamed body needs no retry.</summary>
        private HttpWebRequest NewRequest(string url, string method)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            NetworkCredential c = mSession.Credentials;
            if (c != null)
            {
                request.Credentials = c;
                request.Headers["Authorization"] = "Basic " +
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(c.UserName + ":" + c.Password));
            }
            return request;
        }
    }
}
