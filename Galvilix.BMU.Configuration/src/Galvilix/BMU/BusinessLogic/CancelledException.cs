/*
 * Declares a serializable ApplicationException subtype whose two constructors pass straight to the
 * base, optionally with a message.
 */
using System;

namespace Galvilix.BMU.BusinessLogic
{
    [Serializable()]
    public class CancelledException : ApplicationException
    {
        public CancelledException()
            : base()
        {
        }

        public CancelledException(string message)
            : base(message)
        {
        }
    }
}
