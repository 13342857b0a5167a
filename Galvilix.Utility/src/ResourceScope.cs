/*
 * Network resource scopes numbered from 1, so RESOURCE_CONTEXT is 5.
 */
namespace Galvilix.Utility
{
	/// <summary>
	/// Discovery types for network resources
	/// </summary>
	public enum ResourceScope
	{ 
		RESOURCE_CONNECTED=1, 
		RESOURCE_GLOBALNET, 
		RESOURCE_REMEMBERED, 
		RESOURCE_RECENT, 
		RESOURCE_CONTEXT
	}
}
