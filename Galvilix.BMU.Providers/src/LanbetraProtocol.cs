/*
 * Talks to a remote photo upload service over HTTP. GetAuthenticationTicket sends the login as a
 * GET query string and pulls a ticket out of a plain-text reply. UploadImage puts that ticket,
 * fixed partner fields and the optional album, title and subject into a form collection and hands
 * it to UploadFileEx. UploadFileEx writes a multipart POST by hand and checks the reply against a
 * second pattern. So a caller must fetch a ticket first and then pass it to each upload.
 */
using System;
using System.Net;
using System.Text;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.IO;

using Galvilix.Utility;

namespace Galvilix.BMU.Providers
{
    public class LanbetraProtocol
    {
        /// <summary>
        /// The private constructor stops instances from being made, since every member is static.
        /// </summary>
        private LanbetraProtocol() { }

        #region Public Methods
        /// <summary>
        /// Authenticates to the upload service.  If successful, the returned ticket should be
        /// passed to all other methods in this API. If not successful, this method will throw
        /// a descriptive exception.
        /// </summary>
        /// <param name="server">Root path of server</param>
        /// <param name="login">Lanbetra user account email address </param>
        /// <param name="password">password for that account</param>
        /// <returns></returns>
        public static string GetAuthenticationTicket(string server, string login, string password)
        {
            // Only null is rejected here; empty strings still go to the server.
            if (server == null || login == null || password == null)
                throw new ArgumentException("Null not allowed");
            // The password is logged as a fixed mask, never as its real value.
            DBG.VERBOSE(String.Format("Entering LanbetraProtocl.GetAuthenticationTicket ({0},{1},{2}",
                                server, login, "****"));

            using (WebClient client = new WebClient())
            {
                // BaseAddress lets the relative name "GetAuthenticationTicket" below resolve
                // against the server root, and the QueryString entries are added to that GET.
                client.BaseAddress = server;
                client.QueryString.Add("username", login);
                client.QueryString.Add("password", password);
                client.QueryString.Add("partnerid", "YOUR_PARTNER_ID");
                client.QueryString.Add("partnersubid", "YOUR_PARTNER_SUB_ID");
                try
                {
                    byte[] data = client.DownloadData("GetAuthenticationTicket");
                    string result = Encoding.UTF8.GetString(data);
                    DBG.VERBOSE(String.Format("Response from server: {0}", result));
                    // For example, the reply "Result=OK\n<BR>Ticket=abc123\n<BR>" gives status
                    // "OK" and ticket "abc123". Singleline lets the leading and trailing ".*" span
                    // several lines.
                    Match match = sAuthTicketRegex.Match(result);
                    if (match.Success)
                    {
                        string status = match.Groups["result"].Value;
                        string ticket = match.Groups["ticket"].Value;
                        // The status check ignores case, so "ok" and "Ok" pass as well.
                        if (String.Compare(status, "OK", true) == 0)
                        {
                            // A reply can match the pattern yet hold nothing after "Ticket=", so
                            // this is checked separately.
                            if (ticket.Length == 0)
                                throw new ApplicationException("Got OK from server, but empty ticket! " + result);
                            return ticket;
                        }
                        else
                        {
                            DBG.ERROR("Failed to auth: " + status);
                            // The server's status text becomes the message here. The catch
                            // (Exception) below then wraps it as "Failed to authenticate", so
                            // callers find it in InnerException.
                            throw new ApplicationException(status);
                        }
                    }
                    else
                    {
                        DBG.ERROR("Unexpected response: " + result);
                        throw new ApplicationException("Unexpected response from server: " + result);
                    }
                }
                catch (WebException ex)
                {
                    // Network and HTTP errors are wrapped with a connection message. Every other
                    // failure, including those thrown above, goes to the general handler.
                    DBG.ERROR(ex.ToString());
                    throw new ApplicationException("Failed to connect to server", ex);
                }
                catch (Exception ex)
                {
                    DBG.ERROR(ex.ToString());
                    throw new ApplicationException("Failed to authenticate", ex);
                }
            }
        }

        public static void UploadImage(string server, string ticket, 
                                       string albumName, string title, string subject, 
                                       string file, string fileName)
        {
            // file and fileName are not checked here. A bad path only fails later, when
            // UploadFileEx opens the FileStream.
            if (server == null || ticket == null ||
                albumName == null || title == null || subject == null)
                throw new ArgumentException("Null not allowed");
            // The ticket is masked in the log, just as the password is at login.
            DBG.VERBOSE(String.Format("LanbetraProtocol.UploadImage called with {0},{1},{2},{3},{4},{5},{6}",
                                      server, "****", albumName, title, subject, file, fileName));
            NameValueCollection param = new NameValueCollection();
            param["ProtocolVersion"] = "1";
            param["AuthenticationID"] = ticket;
            param["PartnerID"] = "YOUR_PARTNER_ID";
            param["PartnerSubID"] = "YOUR_PARTNER_SUB_ID";

            // Empty strings leave a field out of the form entirely, so the server never sees an
            // empty value.
            if (albumName.Length > 0) param["Image.AlbumName"] = albumName;
            if (title.Length > 0) param["Image.Title"] = title;
            if (subject.Length > 0) param["Image.Subject"] = subject;

            // The image goes to "<server>/UploadImage" as form part "Image.Data". No cookies are
            // passed, because the ticket travels in the form fields.
            UploadFileEx(file, fileName, server + "/UploadImage", "Image.Data", "image/pjpeg", param, null);
        }

        /// <summary>
        /// Uploads a file along with form fields.  Actually;  this is a generic upload routine
        /// that can post any kind of file to any given url and thi can also have cookies passed
        /// in along with the request.
        /// </summary>
        /// <param name="uploadfile">The full path to the file to be uploaded</param>
        /// <param name="fileName">Hint, used by the remote server.  In this API, should
        /// be equal to base name of uploadfile, I.e. just the root name ofthe file. </param>
        /// <param name="url">Location to send Multi-part POST request</param>
        /// <param name="fileFormName">Multi-part form field name, this is a protocol-specific 
        /// form element name, should be "Image.Data"</param>
        /// <param name="contenttype">Multi-part form content type of file, i.e. image/pjpeg</param>
        /// <param name="querystring">Query string name value collection containing the parameters 
        /// we want to pass along with the POST request.</param>
        /// <param name="cookies">Cookies that will be passed along with the POST request,
        /// allows the server to remember state about this user (ticket)</param>
        public static void UploadFileEx(string uploadfile, string fileName,
                                        string url, string fileFormName, string contenttype,
                                        NameValueCollection querystring,
                                        CookieContainer cookies)
        {
            string response = String.Empty;

            // Missing or empty names fall back to a generic form field name and a binary content
            // type.
            if (fileFormName == null || fileFormName.Length == 0)
            {
                fileFormName = "file";
            }

            if (contenttype == null || contenttype.Length == 0)
            {
                contenttype = "application/octet-stream";
            }

            Uri uri = new Uri(url);
            // This setting applies to the whole process, not just this request.
            ServicePointManager.Expect100Continue = false;
            // The boundary is the current tick count in hex, so it changes from call to call.
            string boundary = DateTime.Now.Ticks.ToString("x");
            HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(uri);
            // A null container sends the request with no cookies.
            webrequest.CookieContainer = cookies;
            webrequest.ContentType = "multipart/form-data; boundary=" + boundary;
            webrequest.Method = "POST";
            webrequest.UserAgent = "Gartelix/1.50";
            // Set before the request starts; it cannot be changed once the body is being written.
            webrequest.Expect = null;


            // Use a StringBuilder to build the query string synchonously.

            StringBuilder query = new StringBuilder();
            // Each collection entry becomes its own form-data part, opened by "--boundary" and
            // closed by CRLF.
            foreach (string key in querystring.Keys)
            {
                query.AppendFormat("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n",
                                boundary, key, querystring[key]);
            }
            // The file part header is written last, with a blank line after it, so the raw file
            // bytes come right after this text.
            query.Append("--");
            query.Append(boundary);
            query.Append("\r\n");
            query.Append("Content-Disposition: form-data; name=\"");
            query.Append(fileFormName);
            query.Append("\"; filename=\"");
            query.Append(fileName);
            query.Append("\"");
            query.Append("\r\n");
            query.Append("Content-Type: ");
            query.Append(contenttype);
            query.Append("\r\n");
            query.Append("\r\n");
            string pre = query.ToString();
            // The headers are UTF-8, so non-ASCII field values still go through. The closing
            // marker is pure ASCII and ends the body with "--boundary--".
            byte[] prebytes = Encoding.UTF8.GetBytes(pre);
            byte[] postbytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
            using (FileStream fs = new FileStream(uploadfile, FileMode.Open, FileAccess.Read))
            {
                // ContentLength must equal the exact byte count written below. For example, a
                // 300-byte header, a 10000-byte file and a 15-digit boundary give 300 + 10000 + (4
                // + 15 + 4) = 10323.
                long length = prebytes.Length + fs.Length + postbytes.Length;
                webrequest.ContentLength = length;

                using (Stream requestStream = webrequest.GetRequestStream())
                {
                    // Write out our form data

                    requestStream.Write(prebytes, 0, prebytes.Length);

                    // Write out the file contents
                    byte[] buffer = new Byte[checked((uint)Math.Min(4096, (int)fs.Length))];
                    int bytesRead = 0;
                    // The file is copied in chunks of up to 4096 bytes. For an empty file the
                    // buffer has length 0, Read returns 0 at once, and no data bytes are written.
                    while ((bytesRead = fs.Read(buffer, 0, buffer.Length)) != 0)
                        requestStream.Write(buffer, 0, bytesRead);

                    // Write out the trailer
                    requestStream.Write(postbytes, 0, postbytes.Length);

                    // Look for a response
                    try
                    {
                        // The response is read while the request stream is still open, inside its
                        // using block.
                        WebResponse responseStream = webrequest.GetResponse();
                        buffer = null;
                        Stream mystrm = responseStream.GetResponseStream();
                        using (StreamReader sr = new StreamReader(mystrm))
                        {
                            response = sr.ReadToEnd();
                        }
                    }
                    catch (WebException ex)
                    {
                        DBG.ERROR(ex.ToString());
                        throw new ApplicationException("Failed to connect to server", ex);
                    }
                }
            }

            // An empty body is treated as a failure before any pattern matching.
            if (response.Length == 0)
            {
                DBG.ERROR("No response from server in LanbetraProtocol.UploadFileEx");
                throw new ApplicationException("No response from server");
            }
            // The reply must hold ErrCode, ErrMsg, Success, Failed and Status in that order, each
            // followed by "\n<BR>" except the last. Anything else counts as an unexpected
            // response.
            Match match = sUploadRegex.Match(response);
            if (match.Success)
            {
                string errCode = match.Groups["errCode"].Value;
                string errMsg = match.Groups["errMsg"].Value;
                string success = match.Groups["success"].Value;
                string failed = match.Groups["failed"].Value;
                string status = match.Groups["status"].Value;
                // Only Success=1 counts as a good upload. For any other value the whole reply text
                // becomes the exception message.
                if (success != "1")
                    throw new ApplicationException(response);
            }
            else
            {
                DBG.ERROR("Unexpected response: " + response);
                throw new ApplicationException("Unexpected response from server: " + response);

            }
        }
        #endregion Public Methods

        #region Private Readonly Members
        /// <summary>
        /// This pattern is used by GetAuthenticationTicket. It is case-insensitive, so "result="
        /// and "ticket=" also match.
        /// </summary>
        private static Regex sAuthTicketRegex = new Regex(
            @"^.*Result=(?<result>.*)\n\<BR\>.*Ticket=(?<ticket>.*)\n\<BR\>.*$",
            RegexOptions.Singleline | RegexOptions.IgnoreCase);

        /// <summary>
        /// Success and Failed must each be a single 0 or 1, and Status must be ERROR or OK, or the
        /// match fails.
        /// </summary>
        private static Regex sUploadRegex = new Regex(
            @"^.*ErrCode=(?<errCode>[0-9]+)\n\<BR\>.*ErrMsg=(?<errMsg>.+)\n\<BR\>.*Success=(?<success>0|1)\n\<BR\>.*Failed=(?<failed>0|1)\n\<BR\>.*Status=(?<status>ERROR|OK).*$",
            RegexOptions.Singleline | RegexOptions.IgnoreCase);
        #endregion Private Readonly Members
    }
}
