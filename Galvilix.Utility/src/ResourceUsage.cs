/*
 * Bit flags meant to be combined with bitwise OR; RESOURCEUSAGE_ALL is 0x13, which covers
 * connectable, container and attached but not NOLOCALDEVICE or SIBLING.
 */
namespace Galvilix.Utility
{
	/// <summary>
	/// Items in the Network Neighborhood have specific attributes 
	/// (like being containers, description strings, or remote 
	/// names).This enumeration denotes the attributes that a network 
	/// item may have.
	/// </summary>
	public enum ResourceUsage
	{ 
		RESOURCEUSAGE_CONNECTABLE=0x00000001, 
		RESOURCEUSAGE_CONTAINER=0x00000002, 
		RESOURCEUSAGE_NOLOCALDEVICE=0x00000004,
		RESOURCEUSAGE_SIBLING=0x00000008, 
		RESOURCEUSAGE_ATTACHED=0x00000010, 
		RESOURCEUSAGE_ALL=(RESOURCEUSAGE_CONNECTABLE | RESOURCEUSAGE_CONTAINER | RESOURCEUSAGE_ATTACHED) 
	}
}
