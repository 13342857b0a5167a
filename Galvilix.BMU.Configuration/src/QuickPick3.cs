namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// The quick pick page (what a plan backs up) under the name the wizard and the provider page
	/// use; QuickPick2 is the page.
	/// </summary>
	public class QuickPick3 : QuickPick2
	{
	}
}
