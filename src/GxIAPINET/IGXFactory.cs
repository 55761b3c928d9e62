/*
 * The library's front object. Init and Uninit bracket its use, and the UpdateDeviceList family
 * fills or returns IGXDeviceInfo entries. The Open calls turn an IP, MAC, serial or user ID into
 * an IGXDevice. The Create calls return image tools that take no device, and GetInterface and
 * GetAllInterfaceInfo reach the interfaces.
 */
using System;
using System.Collections.Generic;

namespace GxIAPINET
{
    /// <summary>
    /// The library's entry point: starts and stops the driver, finds interfaces and cameras, opens
    /// cameras and creates the image tools. There is one per process, from GetInstance.
    /// </summary>
    public abstract class IGXFactory
    {
        public IGXFactory()
        {
        }

        /// <summary>
        /// The only static member: it returns what CGXFactory.GetInstance gives, so callers never
        /// name the concrete class.
        /// </summary>
        public static IGXFactory GetInstance()
        {
            return CGXFactory.GetInstance();
        }

        public abstract void Init();

        public abstract void Uninit();

        public abstract void SetLogType(uint emLogType);

        public abstract void GetLogType(ref uint emLogType);

        /// <summary>
        /// This overload fills a caller's list; the overload taking only a timeout returns an array
        /// instead.
        /// </summary>
        public abstract void UpdateDeviceList(uint nTimeout, List<IGXDeviceInfo> listDeviceInfo);

        public abstract void UpdateAllDeviceList(uint nTimeout, List<IGXDeviceInfo> listDeviceInfo);

        /// <summary>
        /// pResults is a native-sized pointer and pNumResults a count by reference, as in
        /// GXGigEIssueActionCommand.
        /// </summary>
        public abstract void GigEIssueActionCommand(uint deviceKey, uint groupKey, uint groupMask, string pBroadcastAddress, string pSpecialAddress, uint timeoutMs, ref uint pNumResults, nint pResults);

        public abstract void GigEIssueScheduledActionCommand(uint deviceKey, uint groupKey, uint groupMask, ulong actiontimeNs, string pBroadcastAddress, string pSpecialAddress, uint timeoutMs, ref uint pNumResults, nint pResults);

        public abstract IGXDevice OpenDeviceByIP(string strIP, GX_ACCESS_MODE emAccessMode);

        public abstract IGXDevice OpenDeviceByMAC(string strMAC, GX_ACCESS_MODE emAccessMode);

        /// <summary>
        /// Program opens with GX_ACCESS_EXCLUSIVE, using the serial number read from a device info.
        /// </summary>
        public abstract IGXDevice OpenDeviceBySN(string strSN, GX_ACCESS_MODE emAccessMode);

        public abstract IGXDevice OpenDeviceByUserID(string strUserID, GX_ACCESS_MODE emAccessMode);

        public abstract void GigEIpConfiguration(string strDeviceMacAddress, GX_IP_CONFIGURE_MODE emIpConfigMode, string strIpAddress, string strSubnetMask, string strDefaultGateway, string strUserID);

        public abstract void GigEForceIp(string strDeviceMacAddress, string strIpAddress, string strSubnetMask, string strDefaultGateway);

        public abstract void GigEResetDevice(string strDeviceMacAddress, GX_RESET_DEVICE_MODE ui32FeatureInfo);

        public abstract IGXDeviceInfo[] UpdateDeviceList(uint nTimeout);

        public abstract IGXImageFormatConvert CreateImageFormatConvert();

        public abstract IGXImageSpecialFunction CreateImageSpecialFunction();

        /// <summary>
        /// Takes an nTLType value ahead of the timeout, like GXUpdateAllDeviceListEx.
        /// </summary>
        public abstract void UpdateAllDeviceListEx(ulong nTLType, uint nTimeout, List<IGXDeviceInfo> listDeviceInfo);

        public abstract void GetAllInterfaceInfo(List<IGXInterfaceInfo> vectorInterfaceInfo);

        public abstract IGXInterface GetInterface(uint nIndex);

        public abstract IGXImageProcess CreateImageProcess();

        public abstract IGXFlatFieldCorrection CreateFlatFieldCorrection();
    }
}
