/*
 * Contract for registering a product tied to a plugged-in device. The caller hands over the
 * detected devices and registers with an email address and optional profile flags. It then reads
 * the product key or, after a failure, the error text.
 */
namespace Galvilix.Utility
{
	/// <summary>
	/// Interface for registering external devices
	/// </summary>
	public interface IRegisterExternalDevice
	{
		/// <summary>
		/// Gets the product key for the registered hard drive
		/// </summary>
		/// <returns>serial number</returns>
		string GetProductKey();

		/// <summary>
		/// Gets the register error string
		/// </summary>
		/// <returns></returns>
		string GetRegisterError();
		/// <summary>
		/// Overload taking only the email address; the usage flags and build type of the longer
		/// overload are left to the implementation.
		/// </summary>
		bool RegisterProduct(string emailAddress);
		/// <summary>
		/// Registers the hard drive
		/// </summary>
		/// <param name="emailAddress">user email</param>
		/// <param name="personalUse">personal or business user</param>
		/// <param name="businessUse">personal or business user</param>
		/// <param name="updateInformation">whether or not to send information updates</param>
		/// <param name="oem">build type</param>
		/// <returns>true on success</returns>
		bool RegisterProduct(string emailAddress, bool personalUse, bool businessUse, bool updateInformation, string oem);

		/// <summary>
		/// Used by WebRegistrationAdvice to set the devices for validation and registration. 
		/// We already know which device is registered since the RegisterDetail uses a RegisterDevice.
		/// </summary>
		/// <param name="devices">Plugged in devices</param>
		void SetDevices(ExternalDeviceProperties[] devices);
	}
}
