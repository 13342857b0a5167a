/*
 * Event argument types for an RSS reader. One carries an error message through a settable
 * property. The other holds a site name and a URL name, set by its constructor and exposed as
 * public fields.
 */
namespace Galvilix.EvriMex.Utility
{
    using System;
    
    public class RssReaderErrorEventArgs : EventArgs
    {

        //
        // Public member functions
        //
        public RssReaderErrorEventArgs() 
        {
            
        }

		private string message;
		public string Message
		{
			get
			{
				return message;
			}
			set
			{
				message = value;
			}
		}
    }

    public class RssReaderEventArgs : EventArgs
    {
        public String mSiteName;
        public String mUrlName;
        public RssReaderEventArgs(String siteName, String urlName)	
        {
			mSiteName = siteName;
			mUrlName = urlName;
		}
    }
}
