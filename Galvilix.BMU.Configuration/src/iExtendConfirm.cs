namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// The confirm page of the iExtend builds (build_type "iextend"): the Confirm page.
	/// </summary>
	public class iExtendConfirm : Confirm
	{
	}
}
