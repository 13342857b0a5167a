using System;
using System.Collections;

namespace Obveto.Util
	{
	/// <summary>
	/// Delegate that saves a tag for multiple files.
	/// </summary>
	public delegate void MultipleTagInserter(ArrayList Paths, String TagName);
}
