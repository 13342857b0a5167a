namespace Obveto.Util
{
	/// <summary>
	/// Simple void-returning, parameterless delegate.
	/// </summary>
	public delegate void VMethodInvoker();
}
