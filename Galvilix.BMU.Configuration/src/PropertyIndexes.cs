namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// Numbers of the wizard's buttons as ConfigWizard.EnableButton takes them.
	/// </summary>
	public class PropertyIndexes
	{
		public enum ButtonIndex
		{
			Back = 1,
			Next = 2
		}
	}
}
