/*
 * Contract for finding external storage devices, listing the valid ones, choosing the one with the
 * most free space and resolving its accessible path.
 */
namespace Galvilix.Utility
{
	public interface IDetectExternalDevice
	{
		bool IsAccessible(ExternalDeviceProperties device);
		bool IsConnected();
		bool HasValidDevices();
		ExternalDeviceProperties[] GetDevicePaths();
		ExternalDeviceProperties[] GetAllDevices();
		ExternalDeviceProperties GetDeviceWithFreestSpace();
		ExternalDeviceProperties[] GetAllValidDrives();
		string GetDeviceAccessibleLocation(ExternalDeviceProperties device);
	}
}
