using System;
using System.Net;

using Independentsoft.Webdav;

using Galvilix.Utility;

namespace Galvilix.EvriMex
{
    /// <summary>
    /// Holds the WebDAV connection of the base Resource and closes its request stream when
    /// disposed.
    /// </summary>
    public class WebDavResource : Resource, IDisposable
    {
        public WebDavResource(WebdavSession session)
            :base(session)
        {

        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this); // supress finalization since object already disposed
        }

        /// <summary>
        /// Only an explicit Dispose passes true; the finalizer passes false so the request stream,
        /// itself a managed object, is never touched during finalization.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            DBG.INFO("In Dispose Method");
            if (disposing == true) // false disposes only in GC
            {
                DBG.INFO("Closing Connection");
                try
                {
                    HttpWebRequest.GetRequestStream().Close();
                }
                catch (ProtocolViolationException)
                {
                    // the request method carries no body, so there is no stream to close
                }
                catch (InvalidOperationException)
                {
                    // the request was already sent and its stream is no longer open
                }
            }
        } // Dispose


        ~WebDavResource()
        {
            Dispose(false);
        } // ~WebDavResource
    } // Class
} // Namespace
