/*
 * A GalvilixException subclass with the usual four constructors, each passing straight to the
 * base. The protected constructor supports deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Galvilix.Utility
{
	[Serializable]
	public class eSellerateException: GalvilixException
	{
		public eSellerateException()
			: base()
		{
		}

		public eSellerateException(string message)
			: base (message)
		{
		}

		public eSellerateException(string message, Exception inner)
			: base(message,inner)
		{
		}

		protected eSellerateException(SerializationInfo info, StreamingContext context)
			: base (info,context)
		{
		}
	}
}
