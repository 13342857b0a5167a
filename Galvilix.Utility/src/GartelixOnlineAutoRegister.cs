/*
 * Behaves exactly as its base class, passing the oem string straight through.
 */
namespace Galvilix.Utility
{
    public class GartelixOnlineAutoRegister : RegisterExternalDevice
    {

        public GartelixOnlineAutoRegister(string oem):base(oem)
        {
        }
    }
}
