using System;

namespace Galvilix.EvriMex.Providers
{
	/// <summary>
	/// What a provider attaches to the events of a finished download (ProviderEventArgs.Dnp);
	/// the engine only carries it on to the UI.
	/// </summary>
	[Serializable]
	public class DownloadNotifyParam
	{
	}
}
