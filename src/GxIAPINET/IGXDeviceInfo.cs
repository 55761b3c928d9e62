/*
 * Read-only facts one enumeration found about a camera. Program prints the serial, model and
 * class, then opens the first camera by its serial.
 */
using System;

namespace GxIAPINET
{
    /// <summary>
    /// What an enumeration found about one camera.
    /// </summary>
    public abstract class IGXDeviceInfo
    {
        public IGXDeviceInfo()
        {
        }

        public abstract string GetVendorName();

        public abstract string GetModelName();

        public abstract string GetSN();

        public abstract string GetDisplayName();

        public abstract string GetDeviceID();

        public abstract string GetUserID();

        public abstract GX_ACCESS_STATUS GetAccessStatus();

        public abstract GX_DEVICE_CLASS_LIST GetDeviceClass();

        /// <summary>
        /// GetMAC through GetGateway give the camera's network settings, and the GetNIC getters
        /// give the matching fields under that prefix.
        /// </summary>
        public abstract string GetMAC();

        public abstract string GetIP();

        public abstract string GetSubnetMask();

        public abstract string GetGateway();

        public abstract string GetNICMAC();

        public abstract string GetNICIP();

        public abstract string GetNICSubnetMask();

        public abstract string GetNICGateway();

        public abstract string GetNICDescription();
    }
}
