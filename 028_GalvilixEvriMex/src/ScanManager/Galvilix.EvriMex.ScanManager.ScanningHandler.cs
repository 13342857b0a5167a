using System.Collections;

namespace Galvilix.EvriMex.ScanManager
{
	/// <summary>
	/// Both delegates pass the scan results as a hashtable.
	/// </summary>
	public delegate void ScanningHandler(Hashtable ht);
	public delegate void ScanningFinished(Hashtable ht);
}
