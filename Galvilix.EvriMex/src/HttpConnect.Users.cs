/*
 * Sends user, email, file-metadata and configuration requests to web service endpoints through the
 * shared mWebClient and returns each response body as UTF-8 text. Every request method first
 * clears the client's headers and query string and sets user-agent, accept and language headers.
 * Most endpoints then get a query string and signature from GenerateOAuthSignature, using
 * ConfigManager credentials, before the URI is built. An exception raised in the request step is
 * stored in LastException and an empty string is returned instead. All these methods rewrite the
 * one client's state, so calls on an instance must run one at a time; GetContentType and
 * ConfigureClientURL support them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Galvilix.EvriMex.DataAccess;
using Galvilix.Utility;
using System.Net;
using System.Web;
using System.Runtime.Remoting.Messaging;
using System.Collections.Specialized;
using System.Text;
using System.IO;
namespace Galvilix.EvriMex
{
    public partial class HttpConnect : IDisposable    
    {

       /// <summary>
       /// Posts (bNew true) or puts (bNew false) the description of one file slice to
       /// mSendMetaDataUrl and returns the server's reply text. It returns an empty string if
       /// signing fails or any exception occurs. sliceCount and slicePos are sent as decimal
       /// strings, so 4 and 2 become "4" and "2".
       /// </summary>
       public string AddOrUpdateSendFileMetaData(FileInstance fileInstance,string unique_file_id, string packageId, int packagePos, string mimeType,string metadata,int sliceCount,int slicePos, bool bNew)
       {
           // RESP_TEXT starts empty, so every path that does not reach a successful response
           // returns "" rather than null.
           byte[] RESP_BYTES = null;
           string RESP_TEXT = string.Empty;

           // mWebClient is shared by every request method; clearing it first keeps headers and
           // query values from an earlier call out of this request.
           mWebClient.Headers.Clear();
           mWebClient.QueryString.Clear();
           // The user agent combines ConfigManager's product name with the build version, so a
           // name "X" and version "1.2" give "X /1.2 /Platform=1".
           mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("{0} /{1} /Platform=1", ConfigManager.Instance.ProductName, VersionInfo.GetBuildVersion()));
           mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
           mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");          
           // The same verb is given to GenerateOAuthSignature and to UploadValues below, and the
           // two must stay equal. Under OAuth the signed base string includes the HTTP method, so
           // signing one verb and sending another would not match.
           string serviceType = bNew == true ? "POST" : "PUT";
           NameValueCollection ncv = new NameValueCollection();          
           // NameValueCollection keeps insertion order, so the fields go into the form body in the
           // order they are added here.
           ncv.Add("package_id", packageId);
           ncv.Add("package_pos", packagePos.ToString());
           ncv.Add("file_name", fileInstance.Name);
           // The type depends only on the extension of fileInstance.Name, so a file named
           // "scan.TIF" sends "image/tiff" whatever its contents.
           ncv.Add("mime_type", GetContentType(fileInstance.Name));
           // size is the full fileInstance.Length and is sent unchanged on every slice call,
           // whatever slicePos is.
           ncv.Add("size", fileInstance.Length.ToString());
           ncv.Add("file_id", unique_file_id);
           // metadata and checksum are left out entirely when null or empty, rather than being
           // sent as empty fields.
           if (!string.IsNullOrEmpty(metadata))
               ncv.Add("metadata", metadata);
           if (!string.IsNullOrEmpty(fileInstance.Checksum))
               ncv.Add("checksum", fileInstance.Checksum);
           ncv.Add("slice_count", sliceCount.ToString());
           ncv.Add("slice_pos", slicePos.ToString());
          
           string parameters;
           string signatureBaseString;
           string signature;
           string accessTokenSuffix;
           Uri destURI;

           try
           {
               parameters = string.Empty;
               signatureBaseString = string.Empty;
               
               // The signing call receives the endpoint URL, the verb and the consumer and access
               // credentials; the form fields in ncv are not passed to it. The first out value
               // becomes the query string and the second is the signature. When this call returns
               // false, nothing is sent and the method returns an empty string without setting
               // LastException.
               bool bResult = GenerateOAuthSignature(mSendMetaDataUrl,serviceType,ConfigManager.Instance.ConsumerKey, ConfigManager.Instance.ConsumerSecret, ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret, out signatureBaseString, out signature);
               if (bResult)
               {
                   // oauth_token is added only when an access token is configured: with token "t1"
                   // the suffix is "&oauth_token=t1", and with no token it is empty.
                   accessTokenSuffix = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;
                   // The resulting shape is url?<base string>&oauth_signature=<encoded
                   // signature>[&oauth_token=...]. The signature is URL-encoded so that characters
                   // such as '+', '/' or '=' in it stay data within the query.
                   destURI = new Uri(mSendMetaDataUrl + "?" + signatureBaseString + "&oauth_signature=" + HttpUtility.UrlEncode(signature) + accessTokenSuffix);
                   
                   {
                       // GetLeftPart(UriPartial.Path) keeps only the scheme, host and path. The
                       // query, which carries the signature and token, is therefore left out of
                       // what DBG.VERBOSE receives.
                       DBG.VERBOSE(string.Format("AddOrUpdateSendFileMetaData - Base String = {0}", destURI.GetLeftPart(UriPartial.Path)));
                       // UploadValues sends ncv as an application/x-www-form-urlencoded body with
                       // the chosen verb and blocks until the server answers. An HTTP error status
                       // comes back as a WebException and lands in the catch below.
                       RESP_BYTES = mWebClient.UploadValues(destURI, serviceType, ncv);
                       // The response is decoded as UTF-8.
                       RESP_TEXT = Encoding.UTF8.GetString(RESP_BYTES);
                   }
               }
           }
           catch (Exception ex)
           {

               // Every failure in the try, whether from the network, the URI or decoding, ends
               // here. The caller sees an empty string and must read LastException for the cause.
               // This method sets LastException on failure only and does not clear it on success.
               LastException = ex;
           }
           // The reply is returned unparsed; callers interpret its contents.
           return RESP_TEXT;                    
       }

       /// <summary>
       /// Returns a new array holding arr1's bytes followed by arr2's, so {1,2} and {3} give
       /// {1,2,3}, and neither input is changed. A null argument throws NullReferenceException when
       /// its Length is read.
       /// </summary>
       private byte[] combinearrays(byte[] arr1, byte[] arr2)
       {
           byte[] result = new byte[arr1.Length + arr2.Length];
           arr1.CopyTo(result, 0);
           arr2.CopyTo(result, arr1.Length);
           return result;
       }

       #region "For Send - Content Type"

       /// <summary>
       /// Maps a file name to a MIME type by its last extension only, ignoring case.
       /// "archive.tar.gz" gives "application/x-gzip", and a name with no extension, such as
       /// "README", falls to the default.
       /// </summary>
       public static string GetContentType(string fileName)
       {
           // Path.GetExtension includes the leading dot and returns an empty string when there is
           // no extension; ToLower lets ".JPG" match ".jpg". A null fileName makes GetExtension
           // return null, and ToLower then throws.
           string extension = Path.GetExtension(fileName).ToLower();
           string result;

           // Stacked case labels share one result, so several extensions map to the same type. A
           // label may appear only once in a switch, so adding an extension that is already listed
           // will not compile.
           switch (extension)
           {

               case ".ai":
               case ".eps":
               case ".ps":
                   result = "application/postscript";
                   break;

               case ".aif":
               case ".aifc":
               case ".aiff":
                   result = "audio/x-aiff";
                   break;

               case ".asc":
               case ".c":
               case ".cc":
               case ".f":
               case ".f90":
               case ".h":
               case ".hh":
               case ".m":
               case ".txt":
                   result = "text/plain";
                   break;

               case ".asf":
                   result = "video/x-ms-asf";
                   break;

               case ".au":
               case ".snd":
                   result = "audio/basic";
                   break;
               
               case ".avi":
                   result = "video/avi";
                   break;

               case ".bcpio":
                   result = "application/x-bcpio";
                   break;

               case ".bmp":
                   result = "image/bmp";
                   break;

               case ".ccad":
                   result = "application/clariscad";
                   break;


               case ".cdf":
               case ".nc":
                   result = "application/x-netcdf";
                   break;

               case ".cpio":
                   result = "application/x-cpio";
                   break;

               case ".cpt":
                   result = "application/mac-compactpro";
                   break;

               case ".csh":
                   result = "application/x-csh";
                   break;

               case ".css":
                   result = "text/css";
                   break;

               case ".dcr":
               case ".dir":
               case ".dxr":
                   result = "application/x-director";
                   break;

               case ".doc":
                   result = "application/msword";
                   break;

               case ".drw":
                   result = "application/drafting";
                   break;

               case ".dvi":
                   result = "application/x-dvi";
                   break;

               case ".dwg":
                   result = "application/acad";
                   break;

               case ".dxf":
                   result = "application/dxf";
                   break;

               case ".etx":
                   result = "text/x-setext";
                   break;

               case ".ez":
                   result = "application/andrew-inset";
                   break;

               case ".fli":
                   result = "video/x-fli";
                   break;

               case ".gif":
                   result = "image/gif";
                   break;

               case ".gtar":
                   result = "application/x-gtar";
                   break;

               case ".gz":
                   result = "application/x-gzip";
                   break;

               case ".hdf":
                   result = "application/x-hdf";
                   break;

               case ".hqx":
                   result = "application/mac-binhex40";
                   break;
               case ".htm":
               case ".html":
                   result = "text/html";
                   break;

               case ".ice":
                   result = "x-conference/x-cooltalk";
                   break;

               case ".ief":
                   result = "image/ief";
                   break;

               case ".iges":
               case ".igs":
                   result = "model/iges";
                   break;

               case ".ips":
                   result = "application/x-ipscript";
                   break;

               case ".ipx":
                   result = "application/x-ipix";
                   break;

               case ".jpe":
               case ".jpeg":
               case ".jpg":
                   result = "image/jpeg";
                   break;

               case ".js":
                   result = "application/x-javascript";
                   break;

               case ".kar":
               case ".mid":
               case ".midi":
                   result = "audio/midi";
                   break;

               case ".latex":
                   result = "application/x-latex";
                   break;

               case ".lsp":
                   result = "application/x-lisp";
                   break;

               case ".man":
                   result = "application/x-troff-man";
                   break;

               case ".me":
                   result = "application/x-troff-me";
                   break;

               case ".mesh":
               case ".msh":
               case ".silo":
                   result = "model/mesh";
                   break;

               case ".mif":
                   result = "application/vnd.mif";
                   break;

               case ".mime":
                   result = "www/mime";
                   break;

               case ".mov":
               case ".qt":
                   result = "video/quicktime";
                   break;

               case ".movie":
                   result = "video/x-sgi-movie";
                   break;

               case ".m4a":
               case ".m4p":
                   result = "audio/mp4a-latm";
                   break;

               case ".mp2":
               case ".mp3":
               case ".mpga":
                   result = "audio/mpeg";
                   break;

               case ".mp4":
                   result = "video/mp4";
                   break;

               case ".mpe":
               case ".mpeg":
               case ".mpg":
                   result = "video/mpeg";
                   break;

               case ".ms":
                   result = "application/x-troff-ms";
                   break;

               case ".oda":
                   result = "application/oda";
                   break;

               case ".pbm":
                   result = "image/x-portable-bitmap";
                   break;

               case ".pdb":
               case ".xyz":
                   result = "chemical/x-pdb";
                   break;

               case ".pdf":
                   result = "application/pdf";
                   break;

               case ".pgm":
                   result = "image/x-portable-graymap";
                   break;

               case ".pgn":
                   result = "application/x-chess-pgn";
                   break;

               case ".png":
                   result = "image/png";
                   break;

               case ".pnm":
                   result = "image/x-portable-anymap";
                   break;

               case ".ppm":
                   result = "image/x-portable-pixmap";
                   break;

               case ".pot":
               case ".pps":
               case ".ppt":
               case ".ppz":
                   result = "application/mspowerpoint";
                   break;

               case ".pre":
                   result = "application/x-freelance";
                   break;

               case ".prt":
                   result = "application/pro_eng";
                   break;

               case ".ra":
                   result = "audio/x-realaudio";
                   break;

               case ".ram":
               case ".rm":
                   result = "audio/x-pn-realaudio";
                   break;

               case ".ras":
                   result = "image/cmu-raster";
                   break;

               case ".rgb":
                   result = "image/x-rgb";
                   break;

               case ".roff":
               case ".t":
               case ".tr":
                   result = "application/x-troff";
                   break;

               case ".rpm":
                   result = "audio/x-pn-realaudio-plugin";
                   break;

               case ".rtf":
                   result = "text/rtf";
                   break;

               case ".rtx":
                   result = "text/richtext";
                   break;

               case ".scm":
                   result = "application/x-lotusscreencam";
                   break;

               case ".set":
                   result = "application/set";
                   break;

               case ".sgm":
               case ".sgml":
                   result = "text/sgml";
                   break;

               case ".sh":
                   result = "application/x-sh";
                   break;

               case ".shar":
                   result = "application/x-shar";
                   break;

               case ".sit":
                   result = "application/x-stuffit";
                   break;

               case ".skd":
               case ".skm":
               case ".skp":
               case ".skt":
               case ".smi":
               case ".smil":
                   result = "application/smil";
                   break;

               case ".sol":
                   result = "application/solids";
                   break;

               case ".spl":
                   result = "application/x-futuresplash";
                   break;

               case ".src":
                   result = "application/x-wais-source";
                   break;

               case ".step":
               case ".stp":
                   result = "application/STEP";
                   break;

               case ".stl":
                   result = "application/SLA";
                   break;

               case ".sv4cpio":
                   result = "application/x-sv4cpio";
                   break;

               case ".sv4crc":
                   result = "application/x-sv4crc";
                   break;

               case ".swf":
                   result = "application/x-shockwave-flash";
                   break;

               case ".tar":
                   result = "application/x-tar";
                   break;

               case ".tcl":
                   result = "application/x-tcl";
                   break;

               case ".tex":
                   result = "application/x-tex";
                   break;

               case ".texi":
               case ".texinfo":
                   result = "application/x-texinfo";
                   break;

               case ".tif":
               case ".tiff":
                   result = "image/tiff";
                   break;

               case ".tsi":
                   result = "audio/TSP-audio";
                   break;

               case ".tsp":
                   result = "application/dsptype";
                   break;

               case ".tsv":
                   result = "text/tab-separated-values";
                   break;

               case ".unv":
                   result = "application/i-deas";
                   break;

               case ".ustar":
                   result = "application/x-ustar";
                   break;

               case ".vcd":
                   result = "application/x-cdlink";
                   break;

               case ".vda":
                   result = "application/vda";
                   break;

               case ".viv":
               case ".vivo":
                   result = "video/vnd.vivo";
                   break;

               case ".vrml":
               case ".wrl":
                   result = "model/vrml";
                   break;

               case ".wav":
                   result = "audio/x-wav";
                   break;

               case ".xbm":
                   result = "image/x-xbitmap";
                   break;

               case ".xlc":
               case ".xll":
               case ".xlm":
               case ".xls":
               case ".xlw":
                   result = "application/vnd.ms-excel";
                   break;

               case ".xml":
                   result = "text/xml";
                   break;

               case ".xpm":
                   result = "image/x-xpixmap";
                   break;

               case ".xwd":
                   result = "image/x-xwindowdump";
                   break;

               case ".wmv":
                   result = "audio/x-ms-wmv";
                   break;

               case ".zip":
                   result = "application/zip";
                   break;

               // Any extension not listed, including the empty one, is sent as generic binary
               // data.
               default:
                   result = "application/octet-stream";
                   break;
           }


           return result;
       }
       #endregion "For Send"

        /// <summary>
        /// Fetches user information for userName with a signed GET to mUserUrl and returns the
        /// reply text. It returns an empty string on signing failure or exception.
        /// </summary>
        public string GetUserInfoFromServer(string userName)
        {
            byte[] RESP_BYTES = null;
            string RESP_TEXT = string.Empty;

            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            // Unlike AddOrUpdateSendFileMetaData, this user agent puts fixed name text before the
            // version instead of ConfigManager's product name.
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

            string strURLSuffix = string.Empty;
            // The user_name parameter is appended after the signed query and token and is not
            // given to GenerateOAuthSignature. With userName "user1" the URI ends
            // "&user_name=user1", and the value is inserted as it stands, without URL encoding.
            strURLSuffix = "&user_name=" + userName;
         
            try
            {
                string parameters;
                string signatureBaseString;
                string accessTokenSuffix;
                Uri destURI;
                // The second out value is named parameters here but holds the signature, which is
                // URL-encoded into oauth_signature.
                if (GenerateOAuthSignature(mUserUrl, "GET", ConfigManager.Instance.ConsumerKey, ConfigManager.Instance.ConsumerSecret, ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret, out signatureBaseString, out parameters ))
                {
                    accessTokenSuffix = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;
                    destURI = new Uri(mUserUrl + "?" + signatureBaseString + "&oauth_signature=" + HttpUtility.UrlEncode(parameters) + accessTokenSuffix + strURLSuffix);
                    
                    // Only the path part of the URI is passed on, so the user_name value and the
                    // signature are left out of DBG.VERBOSE.
                    DBG.VERBOSE(string.Format("GetUserInfoFromServer - URL = {0}", destURI.GetLeftPart(UriPartial.Path)));
                    // DownloadData issues a GET and returns the whole body as bytes.
                    RESP_BYTES = mWebClient.DownloadData(destURI);
                    RESP_TEXT = Encoding.UTF8.GetString(RESP_BYTES);
                    
                }
            }
            catch (Exception ex)
            {

                LastException = ex;              
            }
           return RESP_TEXT;                    
        }

        /// <summary>
        /// Asks mUserAvailableUrl about userName with a signed GET and returns the raw reply text
        /// without interpreting it. It returns an empty string on signing failure or exception.
        /// </summary>
        public string CheckUserAvailability(string userName)
        {
            byte[] RESP_BYTES = null;
            string RESP_TEXT = string.Empty;

            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

            string strURLSuffix = string.Empty;
            // Follows the same pattern as GetUserInfoFromServer but with the key "name", so
            // "user1" adds "&name=user1" after the signed part.
            strURLSuffix = "&name=" + userName;

            try
            {
                string parameters;
                string signatureBaseString;
                string accessTokenSuffix;
                Uri destURI;
                if (GenerateOAuthSignature(mUserAvailableUrl, "GET", ConfigManager.Instance.ConsumerKey, ConfigManager.Instance.ConsumerSecret, ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret, out signatureBaseString, out parameters))
                {
                    accessTokenSuffix = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;
                    destURI = new Uri(mUserAvailableUrl + "?" + signatureBaseString + "&oauth_signature=" + HttpUtility.UrlEncode(parameters) + accessTokenSuffix + strURLSuffix);
                    
                    DBG.VERBOSE(string.Format("CheckUserAvailability - URL = {0}", destURI.GetLeftPart(UriPartial.Path)));
                    RESP_BYTES = mWebClient.DownloadData(destURI);
                    RESP_TEXT = Encoding.UTF8.GetString(RESP_BYTES);
                    
                }
            }
            catch (Exception ex)
            {

                LastException = ex;
            }
            return RESP_TEXT;
        }

        /// <summary>
        /// Updates user_name, first_name, last_name and, optionally, email with a signed PUT. It
        /// uses mUserUrl, the same URL that GetUserInfoFromServer reads with GET and CreateUser
        /// posts to.
        /// </summary>
        public string ModifyUser(string userName, string firstName, string lastName, string email_address)
        {
            byte[] RESP_BYTES = null;
            string RESP_TEXT = string.Empty;
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");
            NameValueCollection ncv = new NameValueCollection();
            ncv.Add("user_name", userName);
            ncv.Add("first_name", firstName);
            ncv.Add("last_name", lastName);
            // A null or empty email_address omits the email field, so the request carries no email
            // value.
            if (!string.IsNullOrEmpty(email_address))
                ncv.Add("email", email_address);


            try
            {
                string parameters;
                string signatureBaseString;
                string accessTokenSuffix;
                Uri destURI;
                // The verb "PUT" appears both here and in UploadValues, and the two must stay
                // equal.
                if (GenerateOAuthSignature(mUserUrl, "PUT", ConfigManager.Instance.ConsumerKey, ConfigManager.Instance.ConsumerSecret, ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret, out signatureBaseString, out parameters))
                {
                    accessTokenSuffix = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;
                    destURI = new Uri(mUserUrl + "?" + signatureBaseString + "&oauth_signature=" + HttpUtility.UrlEncode(parameters) + accessTokenSuffix);
                    
                    DBG.INFO(string.Format("ModifyUser - URL = {0}", destURI.GetLeftPart(UriPartial.Path)));
                    // UploadValues with "PUT" sends the fields as a form-encoded body, just as
                    // with POST.
                    RESP_BYTES = mWebClient.UploadValues(destURI, "PUT", ncv);
                    RESP_TEXT = Encoding.UTF8.GetString(RESP_BYTES);
                    
                }
            }
            catch (Exception ex)
            {

                LastException = ex;                
            }
            return RESP_TEXT;                
        }

        /// <summary>
        /// Registers a user with a signed POST to mUserUrl and returns the reply text, or an empty
        /// string on signing failure or exception. newUser is sent as its decimal string, so 1
        /// becomes "1".
        /// </summary>
        public string CreateUser(string userName, string firstName, string lastName, string emailAddress, string password, int newUser)
        {
            byte[] RESP_BYTES = null;
            string RESP_TEXT = string.Empty;
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");
            // GetESellerId runs before the try block, so an exception from it reaches the caller
            // instead of LastException.
            String eSellerId = GetESellerId();
            DBG.INFO(string.Format("CreateUser: eSellerID is [{0}]", eSellerId));

            NameValueCollection ncv = new NameValueCollection();
            ncv.Add("user_name", userName);
            ncv.Add("first_name", firstName);
            ncv.Add("last_name", lastName);
            ncv.Add("eseller_id", eSellerId);
            
            // Only the output of Encryptor.HashFromString goes in the password field; the plain
            // password is not added to the form.
            string pwd = Encryptor.HashFromString(password);
            ncv.Add("password", pwd);
            ncv.Add("email", emailAddress);
            ncv.Add("new_user", Convert.ToString(newUser));
           

            try
            {
                string parameters;
                string signatureBaseString;
                Uri destURI;
                if (GenerateOAuthSignature(mUserUrl, "POST", ConfigManager.Instance.ConsumerKey, ConfigManager.Instance.ConsumerSecret, ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret, out signatureBaseString, out parameters))
                {
                    // Unlike ModifyUser, no oauth_token is appended here, although the access
                    // token and secret are passed to the signing call.
                    destURI = new Uri(mUserUrl + "?" + signatureBaseString + "&oauth_signature=" + HttpUtility.UrlEncode(parameters));
                    
                    DBG.INFO(string.Format("CreateUser - Base String = {0}", destURI.OriginalString));
                    RESP_BYTES = mWebClient.UploadValues(destURI, "POST", ncv);
                    RESP_TEXT = Encoding.UTF8.GetString(RESP_BYTES);
                    
                }
            }
            catch (Exception ex)
            {

                LastException = ex;                
            }
            return RESP_TEXT;                
        }

        /// <summary>
        /// Adds (bNew true, POST) or replaces (bNew false, PUT) the user's email at
        /// mUserEmailUpdateUrl and returns the reply text. It returns an empty string on signing
        /// failure or exception.
        /// </summary>
        public string AddorUpdateEmailAddress(string emailAddress, bool bNew)
        {
            byte[] RESP_BYTES = null;
            string RESP_TEXT = string.Empty;
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");
           
            NameValueCollection ncv = new NameValueCollection();            
            ncv.Add("email", emailAddress);


            try
            {
                string parameters;
                string signatureBaseString;
                Uri destURI;
                // The verb is chosen by the same bNew test here and at UploadValues, and both
                // expressions must give the same verb.
                if (GenerateOAuthSignature(mUserEmailUpdateUrl, (bNew == true ? "POST" : "PUT"), ConfigManager.Instance.ConsumerKey, ConfigManager.Instance.ConsumerSecret, ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret, out signatureBaseString, out parameters))
                {
                    // No oauth_token parameter is added to this URI.
                    destURI = new Uri(mUserEmailUpdateUrl + "?" + signatureBaseString + "&oauth_signature=" + HttpUtility.UrlEncode(parameters));
                    
                    DBG.INFO(string.Format("AddorUpdateEmailAddress - Base String = {0}", destURI.OriginalString));
                    RESP_BYTES = mWebClient.UploadValues(destURI, (bNew == true ? "POST" : "PUT"), ncv);
                    RESP_TEXT = Encoding.UTF8.GetString(RESP_BYTES);
                    
                }
            }
            catch (Exception ex)
            {

                LastException = ex;
            }
            return RESP_TEXT;
        }



        /// <summary>
        /// Queries mUserUrl with a plain GET that carries only the email in the query string; no
        /// OAuth signature or token is added.
        /// </summary>
        public string VerifyEmail(string emailAddress)
        {
            byte[] RESP_BYTES = null;
            string RESP_TEXT = string.Empty;
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

            NameValueCollection ncv = new NameValueCollection();
            ncv.Add("email", emailAddress);
            // Assigning QueryString makes WebClient append the email pair to mUserUrl when it
            // sends the request. The ncv object itself becomes the client's collection, so the
            // next method's QueryString.Clear empties it.
            mWebClient.QueryString = ncv;


            try
            {                
                Uri destURI;
              
                {
                    // This block runs unconditionally; there is no signing step that could skip
                    // the request.
                    destURI = new Uri(mUserUrl);
                    
                    DBG.INFO(string.Format("VerifyEmail - URL = {0}", destURI.OriginalString));
                    RESP_BYTES = mWebClient.DownloadData(destURI);
                    RESP_TEXT = Encoding.UTF8.GetString(RESP_BYTES);
                    
                }
            }
            catch (Exception ex)
            {

                LastException = ex;
            }
            return RESP_TEXT;   
            
            
        }

        /// <summary>
        /// Posts the recipient and owner email lists to mMarketingInfoUrl and returns the reply
        /// text, or an empty string on signing failure or exception.
        /// </summary>
        public string SendMarketingInfo(string recipientEmails, string ownerEmails)
        {
            byte[] RESP_BYTES = null;
            string RESP_TEXT = string.Empty;

            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

            NameValueCollection ncv = new NameValueCollection();
            ncv.Add("recipient_emails", recipientEmails);
            ncv.Add("owner_emails", ownerEmails);

            try
            {
                string parameters;
                string signatureBaseString;
                Uri destURI;
                // Empty strings are passed for the access token and its secret, so the request is
                // signed with the consumer key and secret alone, and no oauth_token is appended.
                if (GenerateOAuthSignature(mMarketingInfoUrl, "POST", ConfigManager.Instance.ConsumerKey, ConfigManager.Instance.ConsumerSecret, string.Empty,string.Empty, out signatureBaseString, out parameters))
                {
                    destURI = new Uri(mMarketingInfoUrl + "?" + signatureBaseString + "&oauth_signature=" + HttpUtility.UrlEncode(parameters));
                    
                    DBG.INFO(string.Format("SendMarketingInfo - Base String = {0}", destURI.OriginalString));
                    RESP_BYTES = mWebClient.UploadValues(destURI, "POST", ncv);
                    RESP_TEXT = Encoding.UTF8.GetString(RESP_BYTES);
                    
                }
            }
            catch (Exception ex)
            {

                LastException = ex;
            }
            return RESP_TEXT;                
        }

        /// <summary>
        /// Posts an email address and password to mGetContactUrl with a signed request and returns
        /// the reply text, or an empty string on signing failure or exception.
        /// </summary>
        public string GetEmailContacts(string email, string password)
        {
            byte[] RESP_BYTES = null;
            string RESP_TEXT = string.Empty;

            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");
            
            NameValueCollection ncv = new NameValueCollection();
            ncv.Add("email", email);
            // The password is passed as given; unlike in CreateUser, it is not run through
            // Encryptor.HashFromString.
            ncv.Add("password", password);



            try
            {
                string parameters;
                string signatureBaseString;
                string accessTokenSuffix;
                Uri destURI;
                if (GenerateOAuthSignature(mGetContactUrl, "POST", ConfigManager.Instance.ConsumerKey, ConfigManager.Instance.ConsumerSecret, ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret, out signatureBaseString, out parameters))
                {
                    accessTokenSuffix = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;
                    destURI = new Uri(mGetContactUrl + "?" + signatureBaseString + "&oauth_signature=" + HttpUtility.UrlEncode(parameters) + accessTokenSuffix);
                    
                    // Only the path of the URI reaches DBG.INFO, so the signature and token in the
                    // query are not included.
                    DBG.INFO(string.Format("GetEmailContacts - Base String = {0}", destURI.GetLeftPart(UriPartial.Path)));
                    RESP_BYTES = mWebClient.UploadValues(destURI, "POST", ncv);
                    RESP_TEXT = Encoding.UTF8.GetString(RESP_BYTES);
                    
                }
            }
            catch (Exception ex)
            {

                LastException = ex;
            }
            return RESP_TEXT;                    
        }

        /// <summary>
        /// Sends a signed GET to mSpringboardUrl and returns the reply text unparsed, or an empty
        /// string on signing failure or exception.
        /// </summary>
        public string GetSpringboardURL()
        {
            byte[] RESP_BYTES = null;
            string RESP_TEXT = string.Empty;

            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");
                        

            try
            {
                string parameters;
                string signatureBaseString;
                string accessTokenSuffix;
                Uri destURI;
                if (GenerateOAuthSignature(mSpringboardUrl, "GET", ConfigManager.Instance.ConsumerKey, ConfigManager.Instance.ConsumerSecret, ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret, out signatureBaseString, out parameters))
                {
                    accessTokenSuffix = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;
                    destURI = new Uri(mSpringboardUrl + "?" + signatureBaseString + "&oauth_signature=" + HttpUtility.UrlEncode(parameters) + accessTokenSuffix);
                    
                    DBG.VERBOSE(string.Format("GetSpringboardURL - Base String = {0}", destURI.GetLeftPart(UriPartial.Path)));
                    RESP_BYTES = mWebClient.DownloadData(destURI);
                    RESP_TEXT = Encoding.UTF8.GetString(RESP_BYTES);
                    
                }
            }
            catch (Exception ex)
            {

                LastException = ex;
            }
            return RESP_TEXT;
        }

        /// <summary>
        /// Sends an unsigned GET to mPrintUrl carrying only the fixed headers and no OAuth
        /// parameters. It returns the body text, or an empty string with LastException set on
        /// failure.
        /// </summary>
        public string GetClientURL()
        {
            byte[] RESP_BYTES = null;
            string RESP_TEXT = string.Empty;

            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");




            try
            {

                // new Uri throws UriFormatException for a malformed or empty mPrintUrl; because it
                // is inside the try, that error also ends in LastException.
                Uri destURI = new Uri(mPrintUrl);
                
                DBG.VERBOSE(string.Format("GetClientURL - Base String = {0}", destURI.OriginalString));
                RESP_BYTES = mWebClient.DownloadData(destURI);
                RESP_TEXT = Encoding.UTF8.GetString(RESP_BYTES);
                
            }
            catch (Exception ex)
            {

                LastException = ex;
            }
            return RESP_TEXT;
        }


        /// <summary>
        /// Sends an unsigned GET to mConfigUrl and returns the body as text; a failure gives an
        /// empty string and sets LastException.
        /// </summary>
        public string GetServerConfiguration()
        {
            byte[] RESP_BYTES = null;
            string RESP_TEXT = string.Empty;

            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");
            
            
                    
            try
            {
                // As in GetClientURL, a malformed mConfigUrl fails here inside the try and is
                // recorded in LastException.
                Uri destURI = new Uri(mConfigUrl);
                
                DBG.INFO(string.Format("GetServerConfiguration - Base String = {0}", destURI.OriginalString));
                RESP_BYTES = mWebClient.DownloadData(destURI);
                RESP_TEXT = Encoding.UTF8.GetString(RESP_BYTES);
                
            }
            catch (Exception ex)
            {

                LastException = ex;
            }
            return RESP_TEXT;                
        }

        /// <summary>
        /// Copies the video tutorial and printing URL settings from a server response into
        /// ConfigManager and reports whether the response supplied them.
        /// </summary>
        public bool ConfigureClientURL(String serverResponse)
        {
            // If isValidStatus returns false, bResult keeps this value: nothing is changed and the
            // method returns true.
            bool bResult = true;        // To assume the result is fine.
            // The parser is built before the try, so an exception from its constructor is not
            // caught here and reaches the caller.
            ResponseParser rParser = new ResponseParser(serverResponse);
                       
            try
            {
                // Only a response that ResponseParser reports as valid is examined further.
                if (rParser.isValidStatus())
                {

                    // Each UrlMetadata supplies a Type that selects the setting, an Enable value
                    // for its flag and a Url.
                    List<UrlMetadata> urls = rParser.GetClientURLS();

                    // A null or empty list is the only case that returns false without an
                    // exception.
                    if ((urls != null) && (urls.Count > 0))
                    {
                        // Entries are applied in order, so when two entries share a Type, the
                        // later one's values remain.
                        for (int idUrl = 0; idUrl < urls.Count; idUrl++)
                        {
                            UrlMetadata url = urls[idUrl];
                            // Type must match exactly, including case; any other value, such as
                            // "videotutorial", is skipped silently.
                            switch (url.Type)
                            {
                                case "VideoTutorial":
                                    // The enabled flag is written before the URL. If
                                    // Convert.ToBoolean rejects url.Enable, the catch returns
                                    // false, this entry's URL is not written, and settings from
                                    // earlier entries stay applied.
                                    ConfigManager.Instance.Video_Tutorial_URL_Enabled = Convert.ToBoolean(url.Enable);
                                    ConfigManager.Instance.Video_Tutorial_URL = url.Url;
                                    break;

                                case "Printing":
                                    // Uses the same two-step write as the VideoTutorial case, this
                                    // time for the print flag and URL.
                                    ConfigManager.Instance.Print_URL_Enabled = Convert.ToBoolean(url.Enable);
                                    ConfigManager.Instance.Print_URL = url.Url;
                                    break;
                            } // end switch
                        } // end for
                    }
                    else
                    {
                        bResult = false;    // syntax is valid, yet the required information is missing.
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions here go to DBG.ERROR rather than to LastException, unlike in the
                // request methods.
                DBG.ERROR("HttpConnect::ConfigureClientURL() " + ex.ToString());
                bResult = false;
            }

            // True means the response was applied or its status was not valid; false means the URL
            // entries were missing or an exception occurred.
            return bResult;
        }


    }
}
