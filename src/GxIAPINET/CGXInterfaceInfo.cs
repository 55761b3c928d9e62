/*
 * Copies one native interface description into managed fields once, in the constructor, and the
 * getters only return those cached values. The transport-layer type chooses which member of the
 * native info union is read: USB, GEV, U3V or CXP. Each of these four branches fills the model
 * name, interface ID, display name, serial number and description. Only the GEV branch fills the
 * network fields, and only the CXP branch fills the init flag.
 */
namespace GxIAPINET
{
    using System;

    internal class CGXInterfaceInfo : IGXInterfaceInfo
    {
        /// <summary>
        /// Fixed-size ASCII byte fields are decoded and their trailing NUL padding is trimmed, so a
        /// buffer holding "ABC" followed by NULs gives "ABC". For a type not in the switch, every
        /// string field stays null and the init flag stays 0.
        /// </summary>
        public CGXInterfaceInfo(GX_INTERFACE_SPECIAL_INFO stInterfaceInfo)
        {
            m_emInterFaceType = stInterfaceInfo.emTLayerType;
            // Convert.ToUInt32(false) is 0, so every type except CXP reports an init flag of 0.
            m_ui32InitFlag = Convert.ToUInt32(false);

            switch (m_emInterFaceType)
            {
                case GX_TL_TYPE_LIST.GX_TL_TYPE_USB:
                    m_strModelName = System.Text.Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stUSBIFInfo.chModelName).TrimEnd('\0');
                    m_strInterFaceID = System.Text.Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stUSBIFInfo.chInterfaceID).TrimEnd('\0');
                    m_strDisplayName = System.Text.Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stUSBIFInfo.chDisplayName).TrimEnd('\0');
                    m_strSerialNumber = System.Text.Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stUSBIFInfo.chSerialNumber).TrimEnd('\0');
                    m_strDescription = System.Text.Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stUSBIFInfo.szDescription).TrimEnd('\0');
                    break;

                case GX_TL_TYPE_LIST.GX_TL_TYPE_GEV:
                    // Only element 0 of each address array is used. For USB, U3V and CXP these
                    // four strings stay null.
                    m_strIPAddress = UtilsHelper.UInt32ToIPString(stInterfaceInfo.ifInfo.stGEVIFInfo.nIp[0]);
                    m_strSubnetMask = UtilsHelper.UInt32ToIPString(stInterfaceInfo.ifInfo.stGEVIFInfo.nSubNetMask[0]);
                    m_strGateway = UtilsHelper.UInt32ToIPString(stInterfaceInfo.ifInfo.stGEVIFInfo.nGateWay[0]);
                    m_strMACAddress = UtilsHelper.UInt64ToMacString(stInterfaceInfo.ifInfo.stGEVIFInfo.nMacAddress[0]);

                    m_strModelName = System.Text.Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stGEVIFInfo.chModelName).TrimEnd('\0');
                    m_strInterFaceID = System.Text.Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stGEVIFInfo.chInterfaceID).TrimEnd('\0');
                    m_strDisplayName = System.Text.Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stGEVIFInfo.chDisplayName).TrimEnd('\0');
                    m_strSerialNumber = System.Text.Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stGEVIFInfo.chSerialNumber).TrimEnd('\0');
                    m_strDescription = System.Text.Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stGEVIFInfo.szDescription).TrimEnd('\0');
                    break;

                case GX_TL_TYPE_LIST.GX_TL_TYPE_U3V:
                    m_strModelName = System.Text.Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stU3VIFInfo.chModelName).TrimEnd('\0');
                    m_strInterFaceID = System.Text.Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stU3VIFInfo.chInterfaceID).TrimEnd('\0');
                    m_strDisplayName = System.Text.Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stU3VIFInfo.chDisplayName).TrimEnd('\0');
                    m_strSerialNumber = System.Text.Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stU3VIFInfo.chSerialNumber).TrimEnd('\0');
                    m_strDescription = System.Text.Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stU3VIFInfo.szDescription).TrimEnd('\0');
                    break;

                case GX_TL_TYPE_LIST.GX_TL_TYPE_CXP:
                    m_strModelName = System.Text.Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stCXPIFInfo.chModelName).TrimEnd('\0');
                    m_strInterFaceID = System.Text.Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stCXPIFInfo.chInterfaceID).TrimEnd('\0');
                    m_strDisplayName = System.Text.Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stCXPIFInfo.chDisplayName).TrimEnd('\0');
                    m_strSerialNumber = System.Text.Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stCXPIFInfo.chSerialNumber).TrimEnd('\0');
                    m_strDescription = System.Text.Encoding.ASCII.GetString(stInterfaceInfo.ifInfo.stCXPIFInfo.szDescription).TrimEnd('\0');
                    // Only element 0 of the native flag array is kept.
                    m_ui32InitFlag = stInterfaceInfo.ifInfo.stCXPIFInfo.ui32InitFlag[0];
                    break;
            }
        }

        ~CGXInterfaceInfo()
        {
        }

        /// <summary>
        /// This method hides object.GetType with a different return type. Callers that hold the
        /// object as object get the runtime Type instead of the transport-layer type.
        /// </summary>
        public override GX_TL_TYPE_LIST GetType()
        {
            return m_emInterFaceType;
        }

        /// <summary>
        /// This field is not assigned anywhere in this class, so the method returns whatever value
        /// the field holds.
        /// </summary>
        public override string GetVendorName()
        {
            return m_strVendorName;
        }

        public override string GetModelName()
        {
            return m_strModelName;
        }

        public override string GetSerialNumber()
        {
            return m_strSerialNumber;
        }

        public override string GetDisplayName()
        {
            return m_strDisplayName;
        }

        public override string GetInterfaceID()
        {
            return m_strInterFaceID;
        }

        public override uint GetInitFlag()
        {
            return m_ui32InitFlag;
        }

        /// <summary>
        /// This and the next three getters return null unless the interface is GEV.
        /// </summary>
        public string GetIP()
        {
            return m_strIPAddress;
        }

        public string GetSubnetMask()
        {
            return m_strSubnetMask;
        }

        public string GetGateway()
        {
            return m_strGateway;
        }

        public string GetMacAddress()
        {
            return m_strMACAddress;
        }

        public string GetDescription()
        {
            return m_strDescription;
        }

        private GX_TL_TYPE_LIST m_emInterFaceType;
        private uint m_ui32InitFlag;

        private string m_strGateway;
        private string m_strIPAddress;
        private string m_strSubnetMask;
        private string m_strMACAddress;

        private string m_strDisplayName;
        private string m_strSerialNumber;
        private string m_strInterFaceID;
        private string m_strDescription;
        private string m_strVendorName;
        private string m_strModelName;
        private IGXInterface m_pInterfaceHandle;

        private string TLTypeMixedName = "Mixed";
        private string TLTypeCustomName = "Custom";
        private string TLTypeGEVName = "GEV";
        private string TLTypeCLName = "CL";
        private string TLTypeIIDCName = "IIDC";
        private string TLTypeUVCName = "UVC";
        private string TLTypeCXPName = "CXP";
        private string TLTypeCLHSName = "CLHS";
        private string TLTypeU3VName = "U3V";
        private string TLTypeETHERNETName = "Ethernet";
        private string TLTypePCIName = "PCI";
    }
}
