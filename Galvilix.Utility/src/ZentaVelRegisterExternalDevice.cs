using System;
using System.Collections.Specialized;


namespace Galvilix.Utility
{
    public class ZentaVelRegisterExternalDevice : RegisterExternalDevice
    {
        public ZentaVelRegisterExternalDevice(string oem)
            : base(oem)
        {
            // Both constructors pick the same registry subtree, after the base constructor has
            // run.
            mRegistrySubTree = "ZentaVelDriveInfo";
        }
        public ZentaVelRegisterExternalDevice(Branding.NameType nType, bool bDisplayShield, string oem)
            : base(nType, bDisplayShield, oem)
        {
            mRegistrySubTree = "ZentaVelDriveInfo";
        }
        /// <summary>
        /// Only ZentaVel devices of type "NasDevice" count. Each adds one repeated "hkey[]" entry:
        /// the model name, or the PID if the name is empty. An empty array gives an empty
        /// collection.
        /// </summary>
        public override NameValueCollection GetDeviceRegistrationKeys(ExternalDeviceProperties[] devices)
        {
            NameValueCollection hKeys = new NameValueCollection();
            foreach (ExternalDeviceProperties device in devices)
            {
                if (device is ZentaVelExternalDeviceProperties)
                {
                    ZentaVelExternalDeviceProperties wesEDP = (ZentaVelExternalDeviceProperties)device;
                    if (wesEDP.DeviceType == "NasDevice")
                    {
                        if (!String.IsNullOrEmpty(wesEDP.ModelName))
                        {
                            hKeys.Add("hkey[]", String.Format("{0}", wesEDP.ModelName));
                        }
                        else
                        {
                            hKeys.Add("hkey[]", String.Format("{0}", wesEDP.PID));
                        }
                    }
                }
            }
            return hKeys;
        }
    }
}
