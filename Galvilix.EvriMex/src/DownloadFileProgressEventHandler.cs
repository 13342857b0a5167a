namespace Galvilix.EvriMex
{
    /// <summary>
    /// An event handler to process the progress of a file retrieval.
    /// </summary>
    public delegate void DownloadFileProgressEventHandler(SendDownloadProgressEventArgs args);
    /// <summary>
    /// An event handler to process the progress of a file move on the server.
    /// </summary>
    public delegate void DownloadMoveProgressEventHandler(SendDownloadProgressEventArgs args);
}
