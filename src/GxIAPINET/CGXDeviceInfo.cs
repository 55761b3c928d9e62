using System;
using System.Runtime.InteropServices;

namespace GxIAPINET
{
	/// <summary>
	/// Device information class
	/// </summary>
	internal class CGXDeviceInfo: IGXDeviceInfo
	{
		private GX_ACCESS_STATUS m_emAccessStatus;
		private string m_strSN = "";
		private string m_strVendorName = "";
		private string m_strModelName = "";
		private string m_strDisplayName = "";
		private string m_strDeviceID = "";		
		private string m_strUserID = "";		
		private GX_DEVICE_CLASS_LIST m_emDeviceClass;
		private string m_strMAC = "";
		private string m_strIP = "";
		private string m_strSubnetMask = "";
		private string m_strGateway = "";
		private string m_strNICMAC = "";
		private string m_strNICIP = "";
		private string m_strNICSubnetMask = "";
		private string m_strNICGateway = "";
		private string m_strNICDescription = "";
		private IGXInterface m_interface;

		/// <summary>
		/// Constructor of device information class
		/// </summary>
		/// <param name="stDeviceInfo">Device information structure</param>
		public CGXDeviceInfo(GX_FULL_DEVICE_INFO stDeviceInfo)
		{
			// Access status and device class are copied for every type. The name fields stay empty
			// for any class the switch does not handle.
			m_emAccessStatus = stDeviceInfo.accessStatus;
			m_emDeviceClass = stDeviceInfo.emDevType;
			switch (stDeviceInfo.emDevType)
			{
				// GEV and SMART devices are decoded with the same GEV structure layout.
				case GX_DEVICE_CLASS_LIST.GX_DEVICE_CLASS_GEV:
				case GX_DEVICE_CLASS_LIST.GX_DEVICE_CLASS_SMART:
					GX_FULL_GEV_DEVICE_INFO gevInfo = new GX_FULL_GEV_DEVICE_INFO();
					// The raw union bytes are copied into unmanaged memory so they can be
					// marshalled as a structure. The buffer is freed right after, since the
					// structure has already been copied out into managed memory.
					IntPtr pGevInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(GX_FULL_GEV_DEVICE_INFO)));
					// The copy length is the structure size, so the byte array must be at least
					// that long or Marshal.Copy throws.
					Marshal.Copy(stDeviceInfo.deviceInfo.stGEVDevInfo, 0, pGevInfo, Marshal.SizeOf(typeof(GX_FULL_GEV_DEVICE_INFO)));
					gevInfo = (GX_FULL_GEV_DEVICE_INFO)Marshal.PtrToStructure(pGevInfo, typeof(GX_FULL_GEV_DEVICE_INFO));
                    Marshal.FreeHGlobal(pGevInfo);
                    __CopyGEVDeviceInfo(gevInfo);
					break;
				// CXP, U3V and USB devices fill only the name fields; their network fields stay
				// empty strings.
				case GX_DEVICE_CLASS_LIST.GX_DEVICE_CLASS_CXP:
					GX_FULL_CXP_DEVICE_INFO cxpInfo = new GX_FULL_CXP_DEVICE_INFO();
					IntPtr pCxpInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(GX_FULL_CXP_DEVICE_INFO)));
					Marshal.Copy(stDeviceInfo.deviceInfo.stCXPDevInfo, 0, pCxpInfo, Marshal.SizeOf(typeof(GX_FULL_CXP_DEVICE_INFO)));
					cxpInfo = (GX_FULL_CXP_DEVICE_INFO)Marshal.PtrToStructure(pCxpInfo, typeof(GX_FULL_CXP_DEVICE_INFO));
                    Marshal.FreeHGlobal(pCxpInfo);
                    __CopyCXPDeviceInfo(cxpInfo);
					break;
				case GX_DEVICE_CLASS_LIST.GX_DEVICE_CLASS_U3V:
					GX_FULL_U3V_DEVICE_INFO u3vInfo = new GX_FULL_U3V_DEVICE_INFO();
					IntPtr pU3vInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(GX_FULL_U3V_DEVICE_INFO)));
					Marshal.Copy(stDeviceInfo.deviceInfo.stU3VDevInfo, 0, pU3vInfo, Marshal.SizeOf(typeof(GX_FULL_U3V_DEVICE_INFO)));
					u3vInfo = (GX_FULL_U3V_DEVICE_INFO)Marshal.PtrToStructure(pU3vInfo, typeof(GX_FULL_U3V_DEVICE_INFO));
                    Marshal.FreeHGlobal(pU3vInfo);
                    __CopyU3VDeviceInfo(u3vInfo);
					break;
				case GX_DEVICE_CLASS_LIST.GX_DEVICE_CLASS_USB2:
					GX_FULL_USB_DEVICE_INFO usbInfo = new GX_FULL_USB_DEVICE_INFO();
					IntPtr pUsbInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(GX_FULL_USB_DEVICE_INFO)));
					Marshal.Copy(stDeviceInfo.deviceInfo.stUSBDevInfo, 0, pUsbInfo, Marshal.SizeOf(typeof(GX_FULL_USB_DEVICE_INFO)));
					usbInfo = (GX_FULL_USB_DEVICE_INFO)Marshal.PtrToStructure(pUsbInfo, typeof(GX_FULL_USB_DEVICE_INFO));
                    Marshal.FreeHGlobal(pUsbInfo);
                    __CopyUSBDeviceInfo(usbInfo);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Set the interface object corresponding to the device
		/// </summary>
		/// <param name="objInterface">Interface object</param>
		public void SetInterface(IGXInterface objInterface)
		{
			m_interface = objInterface;
			// A null interface clears the reference but keeps whatever NIC fields were set before.
			if (objInterface != null)
			{
				CGXInterfaceInfo interfaceInfo = (CGXInterfaceInfo)objInterface.GetInterfaceInfo();
				// NIC fields are filled only when the interface is of GEV type; other types leave
				// them as they were.
				if (interfaceInfo.GetType() ==  GX_TL_TYPE_LIST.GX_TL_TYPE_GEV)
				{
					m_strNICIP = interfaceInfo.GetIP();
					m_strNICSubnetMask = interfaceInfo.GetSubnetMask();
					m_strNICGateway = interfaceInfo.GetGateway();
					m_strNICMAC = interfaceInfo.GetMacAddress();
					m_strNICDescription = interfaceInfo.GetDescription();
				}
			}
		}

		/// <summary>
		/// Set the device information object
		/// </summary>
		/// <param name="stDeviceInfo">Device information structure in SDK layer</param>
		public void SetDeviceInfo(GEV_DEVICE_INFO_INTERNAL stDeviceInfo)
		{
			// Unlike the constructor, this overwrites every field, including the NIC ones, from a
			// single structure.
			m_emAccessStatus = stDeviceInfo.accessStatus;		
			m_emDeviceClass = stDeviceInfo.emDevType;
			m_strVendorName = stDeviceInfo.chVendorName;
			m_strModelName = stDeviceInfo.chModelName;
			m_strSN = stDeviceInfo.chSerialNumber;
			m_strDisplayName = stDeviceInfo.chDisplayName;
			m_strDeviceID = stDeviceInfo.chDeviceID;
			m_strUserID = stDeviceInfo.chUserDefinedName;
			// The 64-bit fields are cast to UInt32, keeping their low 32 bits, before being
			// formatted as IP strings.
			m_strIP = UtilsHelper.UInt32ToIPString((UInt32)stDeviceInfo.nCurrentIp);
			m_strSubnetMask = UtilsHelper.UInt32ToIPString((UInt32)stDeviceInfo.nCurrentSubNetMask);
			m_strGateway = UtilsHelper.UInt32ToIPString((UInt32)stDeviceInfo.nDefaultGateWay);
			m_strMAC = UtilsHelper.UInt64ToMacString(stDeviceInfo.nMacAddress);
			m_strNICIP = UtilsHelper.UInt32ToIPString(stDeviceInfo.nInterfaceIP);
			m_strNICSubnetMask = UtilsHelper.UInt32ToIPString(stDeviceInfo.nInterfaceSubMask);
			m_strNICGateway = UtilsHelper.UInt32ToIPString(stDeviceInfo.nInterfaceGateWay);
			m_strNICMAC = UtilsHelper.UInt64ToMacString(stDeviceInfo.nInterfaceMac);
			m_strNICDescription = stDeviceInfo.chInterfaceDesc;
		}

		/// <summary>
		/// Get device vendor name
		/// </summary>
		/// <returns>Vendor name</returns>
		public override string GetVendorName()
		{
			return m_strVendorName;
		}

		/// <summary>
		/// Get device model name
		/// </summary>
		/// <returns>Model Name</returns>
		public override string GetModelName()
		{
			return m_strModelName;
		}

		/// <summary>
		/// Get the device serial number
		/// </summary>
		/// <returns>Device serial number</returns>
		public override string GetSN()
		{
			return m_strSN;
		}

		/// <summary>
		/// Get device display name
		/// </summary>
		/// <returns>Display Name</returns>
		public override string GetDisplayName()
		{
			return m_strDisplayName;
		}

		/// <summary>
		/// Get the device ID
		/// </summary>
		/// <returns>Device ID</returns>
		public override string GetDeviceID()
		{
			return m_strDeviceID;
		}

		/// <summary>
		/// Get device user-defined name
		/// </summary>
		/// <returns>User-defined name</returns>
		public override string GetUserID()
		{
			return m_strUserID;
		}

		public void SetUserID(string userId)
		{
			// The field is written only when the value differs; GetDeviceInfo calls this each time
			// it reads the camera.
			if (m_strUserID != userId)
			{
				m_strUserID = userId;
			}
		}

		/// <summary>
		/// Get the device access status
		/// </summary>
		/// <returns>Device access status</returns>
		public override GX_ACCESS_STATUS GetAccessStatus()
		{
			return m_emAccessStatus;
		}

		/// <summary>
		/// Get device type
		/// </summary>
		/// <returns>Device type</returns>
		public override GX_DEVICE_CLASS_LIST GetDeviceClass()
		{
			return m_emDeviceClass;
		}

		/// <summary>
		/// Get the MAC address of the device
		/// <para>Note:Appliable only to GEV Device</para>
		/// </summary>
		/// <returns>MAC address of the device</returns>
		public override string GetMAC()
		{
			return m_strMAC;
		}

		/// <summary>
		/// Get the IP address of the device
		/// <para>Note:Appliable only to GEV Device</para>
		/// </summary>
		/// <returns>IP address of the device</returns>
		public override string GetIP()
		{
			return m_strIP;
		}

		/// <summary>
		/// Get the subnet mask of the device
		/// <para>Note:Appliable only to GEV Device</para>
		/// </summary>
		/// <returns>Subnet mask of the device</returns>
		public override string GetSubnetMask()
		{
			return m_strSubnetMask;
		}

		/// <summary>
		/// Get the gateway address of the device
		/// <para>Note:Appliable only to GEV Device</para>
		/// </summary>
		/// <returns>Gateway address of the device</returns>
		public override string GetGateway()
		{
			return m_strGateway;
		}

		/// <summary>
		/// Get Interface MAC address of the device
		/// <para>Note:Appliable only to GEV Device</para>
		/// </summary>
		/// <returns>MAC address of the device card</returns>
		public override string GetNICMAC()
		{
			return m_strNICMAC;
		}

		/// <summary>
		/// Get Interface IP address of the device
		/// <para>Note:Appliable only to GEV Device</para>
		/// </summary>
		/// <returns>IP address of the device card</returns>
		public override string GetNICIP()
		{
			return m_strNICIP;
		}

		/// <summary>
		/// Get Interface subnet mask of the device
		/// <para>Note:Appliable only to GEV Device</para>
		/// </summary>
		/// <returns>Subnet mask of the device card</returns>
		public override string GetNICSubnetMask()
		{
			return m_strNICSubnetMask;
		}

		/// <summary>
		/// Get Interface gateway address of the device
		/// <para>Note:Appliable only to GEV Device</para>
		/// </summary>
		/// <returns>Gateway address of the device card</returns>
		public override string GetNICGateway()
		{
			return m_strNICGateway;
		}

		/// <summary>
		/// Get the device card description of the device
		/// <para>Note:Appliable only to GEV Device</para>
		/// </summary>
		/// <returns>Description of device card</returns>
		public override string GetNICDescription()
		{
			return m_strNICDescription;
		}

		/// <summary>
		/// Copy the GEV device information
		/// </summary>
		/// <param name="stDevInfo">Device information structure</param>
		private void __CopyGEVDeviceInfo(GX_FULL_GEV_DEVICE_INFO stDevInfo)
		{
			m_strVendorName = stDevInfo.chVendorName;
			m_strModelName = stDevInfo.chModelName;
			m_strSN = stDevInfo.chSerialNumber;
			m_strDisplayName = stDevInfo.chDisplayName;
			m_strDeviceID = stDevInfo.chDeviceID;
			m_strUserID = stDevInfo.chUserDefinedName;
			// Only the first element of each address array is used.
			m_strIP = UtilsHelper.UInt32ToIPString(stDevInfo.nCurrentIp[0]);
			m_strSubnetMask = UtilsHelper.UInt32ToIPString(stDevInfo.nCurrentSubNetMask[0]);
			m_strGateway = UtilsHelper.UInt32ToIPString(stDevInfo.nDefaultGateWay[0]);
			m_strMAC = UtilsHelper.UInt64ToMacString(stDevInfo.nMacAddress[0]);		
		}

		/// <summary>
		/// Copy the CXP device information
		/// </summary>
		/// <param name="stDevInfo">Device information structure</param>
		private void __CopyCXPDeviceInfo(GX_FULL_CXP_DEVICE_INFO stDevInfo)
		{
			m_strVendorName = stDevInfo.chVendorName;
			m_strModelName = stDevInfo.chModelName;
			m_strSN = stDevInfo.chSerialNumber;
			m_strDisplayName = stDevInfo.chDisplayName;
			m_strDeviceID = stDevInfo.chDeviceID;
			m_strUserID = stDevInfo.chUserDefinedName;
		}

		/// <summary>
		/// Copy the U3V device information
		/// </summary>
		/// <param name="stDevInfo">Device information structure</param>
		private void __CopyU3VDeviceInfo(GX_FULL_U3V_DEVICE_INFO stDevInfo)
		{
			m_strVendorName = stDevInfo.chVendorName;
			m_strModelName = stDevInfo.chModelName;
			m_strSN = stDevInfo.chSerialNumber;
			m_strDisplayName = stDevInfo.chDisplayName;
			m_strDeviceID = stDevInfo.chDeviceID;
			m_strUserID = stDevInfo.chUserDefinedName;
		}

		/// <summary>
		/// Copy the USB device information
		/// </summary>
		/// <param name="stDevInfo">Device information structure</param>
		private void __CopyUSBDeviceInfo(GX_FULL_USB_DEVICE_INFO stDevInfo)
		{
			m_strVendorName = stDevInfo.chVendorName;
			m_strModelName = stDevInfo.chModelName;
			m_strSN = stDevInfo.chSerialNumber;
			m_strDisplayName = stDevInfo.chDisplayName;
			m_strDeviceID = stDevInfo.chDeviceID;
			m_strUserID = stDevInfo.chUserDefinedName;
		}     
		
	}
}
