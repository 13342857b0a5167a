namespace Microsoft.Windows.Forms.Navigation
{
	/// <summary>
	/// Handler signature for page events carrying PageEventArgs.
	/// </summary>
	public delegate void PageEventHandler(object sender, PageEventArgs e);
}
