using System;


namespace Obveto.Util
{
	/// <summary>
	/// Delegate as a signature for a method that starts a new process.
	/// </summary>
	public delegate void  ProcessStarter(string args);

}
