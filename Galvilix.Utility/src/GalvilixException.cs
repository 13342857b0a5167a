using System;
using System.Runtime.Serialization;

namespace Galvilix.Utility
{
	/// <summary>
	/// The product's own errors derive from this.
	/// </summary>
	[Serializable]
	public class GalvilixException : ApplicationException
	{
		public GalvilixException()
		{
		}

		public GalvilixException(string message)
			: base(message)
		{
		}

		public GalvilixException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		protected GalvilixException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}

	/// <summary>
	/// A setting or configuration file that is missing or wrong.
	/// </summary>
	[Serializable]
	public class ConfigurationException : GalvilixException
	{
		public ConfigurationException()
		{
		}

		public ConfigurationException(string message)
			: base(message)
		{
		}

		public ConfigurationException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		protected ConfigurationException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
