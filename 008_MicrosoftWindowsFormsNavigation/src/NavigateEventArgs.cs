namespace Microsoft.Windows.Forms.Navigation
{
	/// <summary>
	/// Handler signature for navigation events carrying NavigateEventArgs.
	/// </summary>
	public delegate void NavigateEventHandler(object sender, NavigateEventArgs e);
}
