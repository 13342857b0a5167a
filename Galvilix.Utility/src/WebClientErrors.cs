/*
 * Fixed error-message strings kept as constants and read through the type name; the class holds no
 * state.
 */
namespace Galvilix.Utility
{
	public class WebClientErrors
	{

		public const string TIMED_OUT = "timed out";
		public const string UNKNOWN_ERROR = "Unknown error";
		public const string REMOTE_SERVER_NOT_AVAILABLE = "The remote name could not be resolved";
		public const string UNABLE_TO_CONNECT_REMOTE_SERVER = "Unable to connect to the remote server";

		public WebClientErrors()
		{
		}

	}
}
