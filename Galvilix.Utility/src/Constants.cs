namespace Galvilix.Utility
{
	/// <summary>
	/// Fixed names the web calls use.
	/// </summary>
	public class Constants
	{
		public enum HttpVerbs
		{
			GET,
			POST,
			PUT,
			DELETE
		}
	}
}
