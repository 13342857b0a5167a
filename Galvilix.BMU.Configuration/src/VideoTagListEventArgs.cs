/*
 * Carries a list of video tags to the handlers of an event.
 */
using System;
using System.Collections;

namespace Galvilix.BMU.Configuration
{
    public class VideoTagListEventArgs : EventArgs
    {
        /// <summary>
        /// An untyped list that starts empty and is filled after construction.
        /// </summary>
        public ArrayList tags = new ArrayList();

        public VideoTagListEventArgs()
        {
        }
    }
}
