using System;

namespace GxIAPINET
{
    /// <summary>
    /// What an enumeration found about one interface.
    /// </summary>
    public abstract class IGXInterfaceInfo
    {
        public IGXInterfaceInfo()
        {
        }

        /// <summary>
        /// The transport-layer type; hides object.GetType.
        /// </summary>
        public new abstract GX_TL_TYPE_LIST GetType();

        public abstract string GetVendorName();

        public abstract string GetModelName();

        public abstract string GetSerialNumber();

        public abstract string GetDisplayName();

        public abstract string GetInterfaceID();

        public abstract uint GetInitFlag();
    }
}
