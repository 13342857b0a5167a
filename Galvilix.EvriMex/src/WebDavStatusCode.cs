namespace Galvilix.EvriMex
{
	/// <summary>
	/// HTTP status of a WebDAV transfer, by its number.
	/// </summary>
	public enum WebDavStatusCode
	{
		OK = 200,
		Created = 201,
		NoContent = 204,
		InternalServerError = 500
	}
}
