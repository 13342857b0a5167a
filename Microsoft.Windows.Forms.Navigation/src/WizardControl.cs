using System.Windows.Forms;

namespace Microsoft.Windows.Forms.Navigation
{
	/// <summary>
	/// Base control of Frame. Pages reach the wizard's shared state through its Tag.
	/// </summary>
	public class WizardControl : UserControl
	{
	}
}
