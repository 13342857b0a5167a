namespace Galvilix.EvriMex
{
	/// <summary>
	/// The FTP store. RewritableFileStore2 tells it apart by type; the class itself comes with
	/// the network stores (issue 7).
	/// </summary>
	public abstract class FTPFileStore2 : RewritableFileStore2
	{
		protected FTPFileStore2(string baseDir, string userDir, string instanceID) : base(baseDir, userDir, instanceID)
		{
		}
	}
}
