/*
 * Network resource types numbered 0 to 3, with RESOURCETYPE_ANY as 0.
 */
namespace Galvilix.Utility
{
	/// <summary>
	/// This enumeration denotes the types of network resources.
	/// </summary>
	public enum ResourceType
	{ 
		RESOURCETYPE_ANY, 
		RESOURCETYPE_DISK, 
		RESOURCETYPE_PRINT, 
		RESOURCETYPE_RESERVED
	}
}
