using System;

namespace Galvilix.Utility
{
    /// <summary>
    /// RssReaderErrorEventArgs.
    /// </summary>
    public class RssReaderErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Left null by the parameterless constructor until the raiser sets Message; handlers
        /// should allow for an unset message.
        /// </summary>
        private string message;
        /// <summary>
        /// Gets or sets Message
        /// </summary>
        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        /// <summary>
        /// Constructor for RssReaderErrorEventArgs.
        /// </summary>
        public RssReaderErrorEventArgs()
        {
        }
    }
}
