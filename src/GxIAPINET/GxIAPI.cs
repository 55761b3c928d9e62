/*
 * Declares the camera driver's native entry points, grouped by role: library start-up and errors,
 * enumeration of interfaces and cameras, opening devices and their streams, GigE network commands,
 * feature access by name on a port handle, acquisition, and device callbacks. Handles come back
 * through ref IntPtr arguments and are passed on to later calls. For example, a device handle from
 * GXOpenDevice feeds GXGetDataStreamHandleFromDev, whose stream handle feeds GXStartGrab. Counts
 * and sizes travel by reference so the driver can report them.
 */
using System;
using System.Runtime.InteropServices;

namespace GxIAPINET
{
    /// <summary>
    /// Calls into the camera driver (libGxIAPI). Every function returns a GX_STATUS_LIST code;
    /// on failure GXGetLastError gives the code and text of the last error.
    /// </summary>
    internal static class GxIAPI
    {
        /// <summary>
        /// A bare library name: the runtime adds the platform prefix and extension, so "GxIAPI"
        /// resolves to libGxIAPI.
        /// </summary>
        private const string DLL = "GxIAPI";

        [DllImport(DLL)] public static extern int GXInitLib();
        [DllImport(DLL)] public static extern int GXCloseLib();
        /// <summary>
        /// pszErrText is a ref byte, i.e. the address of one byte, and that address is where the
        /// driver writes the text. pSize goes by reference so its value can be both read and
        /// updated.
        /// </summary>
        [DllImport(DLL)] public static extern int GXGetLastError(ref GX_STATUS_LIST pErrorCode, ref byte pszErrText, ref uint pSize);
        [DllImport(DLL)] public static extern int GXSetLogType(uint ui32LogType);
        [DllImport(DLL)] public static extern int GXGetLogType(ref uint pui32LogType);

        /// <summary>
        /// The number of cameras found comes back in punNumDevices, and nTimeOut bounds the search.
        /// </summary>
        [DllImport(DLL)] public static extern int GXUpdateDeviceList(ref uint punNumDevices, uint nTimeOut);
        [DllImport(DLL)] public static extern int GXUpdateAllDeviceList(ref uint punNumDevices, uint nTimeOut);
        /// <summary>
        /// Takes a 64-bit nTLType value ahead of the same arguments as GXUpdateAllDeviceList.
        /// </summary>
        [DllImport(DLL)] public static extern int GXUpdateAllDeviceListEx(ulong nTLType, ref uint punNumDevices, uint nTimeOut);
        [DllImport(DLL)] public static extern int GXGetInterfaceNum(ref uint punNumInterfaces);
        /// <summary>
        /// This name starts with "Gx", where every other entry here starts "GX". DllImport uses the
        /// method name as the export name, so it must match the library exactly.
        /// </summary>
        [DllImport(DLL)] public static extern int GxGetInterfaceSpecialInfo(uint nIndex, ref GX_INTERFACE_SPECIAL_INFO pstInterfaceInfo);
        [DllImport(DLL)] public static extern int GXGetInterfaceHandle(uint nIndex, ref IntPtr phInterface);
        /// <summary>
        /// Fills pDeviceInfo with a GX_FULL_DEVICE_INFO for each camera of the last enumeration on
        /// that interface. With a null pDeviceInfo it only reports the count.
        /// </summary>
        [DllImport(DLL)] public static extern int GXGetInterfaceDeviceList(IntPtr hInterface, IntPtr pDeviceInfo, ref uint punNumDevices);

        /// <summary>
        /// GX_OPEN_PARAM goes by reference as a pointer to the caller's structure; the new device
        /// handle comes back in phDevice.
        /// </summary>
        [DllImport(DLL)] public static extern int GXOpenDevice(ref GX_OPEN_PARAM pOpenParam, ref IntPtr phDevice);
        [DllImport(DLL)] public static extern int GXCloseDevice(IntPtr hDevice);
        /// <summary>
        /// These calls derive further handles or counts from an open device: its parent interface,
        /// its local device, its interface info and its data streams.
        /// </summary>
        [DllImport(DLL)] public static extern int GXGetParentInterfaceFromDev(IntPtr hDevice, ref IntPtr phInterface);
        [DllImport(DLL)] public static extern int GXGetLocalDeviceHandleFromDev(IntPtr hDevice, ref IntPtr phLocalDevice);
        [DllImport(DLL)] public static extern int GXGetInterfaceInfoByDeviceHandle(IntPtr hDevice, ref GX_INTERFACE_SPECIAL_INFO pstInterfaceInfo);
        [DllImport(DLL)] public static extern int GXGetDataStreamNumFromDev(IntPtr hDevice, ref uint pnDSNum);
        /// <summary>
        /// nDSIndex counts from 1, like the interface indexes.
        /// </summary>
        [DllImport(DLL)] public static extern int GXGetDataStreamHandleFromDev(IntPtr hDevice, uint nDSIndex, ref IntPtr phStream);

        /// <summary>
        /// The GigE calls address a camera by a MAC address string rather than by a handle, and all
        /// their strings go out in the default ANSI character set.
        /// </summary>
        [DllImport(DLL)] public static extern int GXGigEIpConfiguration(string pszDeviceMacAddress, GX_IP_CONFIGURE_MODE emIpConfigMode, string pszIpAddress, string pszSubnetMask, string pszDefaultGateway, string pszUserID);
        [DllImport(DLL)] public static extern int GXGigEForceIp(string pszDeviceMacAddress, string pszIpAddress, string pszSubnetMask, string pszDefaultGateway);
        [DllImport(DLL)] public static extern int GXGigEResetDevice(string pszDeviceMacAddress, GX_RESET_DEVICE_MODE emResetMode);
        /// <summary>
        /// pnNumResults goes by reference alongside the pResultList pointer; the scheduled variant
        /// adds nActionTime before the addresses.
        /// </summary>
        [DllImport(DLL)] public static extern int GXGigEIssueActionCommand(uint nDeviceKey, uint nGroupKey, uint nGroupMask, string pszBroadcastAddress, string pszSpecialAddress, uint nTimeoutMs, ref uint pnNumResults, IntPtr pResultList);
        [DllImport(DLL)] public static extern int GXGigEIssueScheduledActionCommand(uint nDeviceKey, uint nGroupKey, uint nGroupMask, ulong nActionTime, string pszBroadcastAddress, string pszSpecialAddress, uint nTimeoutMs, ref uint pnNumResults, IntPtr pResultList);

        [DllImport(DLL)] public static extern int GXGetFeatureNameList(IntPtr hPort, IntPtr pFeatureNameList, ref uint pnFeatureNum);
        /// <summary>
        /// The calls from here to GXSetCommandValueEx name a feature by string on hPort, the handle
        /// whose node map is addressed.
        /// </summary>
        [DllImport(DLL)] public static extern int GXGetFeatureType(IntPtr hPort, string pszName, ref GX_FEATURE_TYPE pFeatureType);
        [DllImport(DLL)] public static extern int GXGetNodeAccessMode(IntPtr hPort, string pszName, ref GX_NODE_ACCESS_MODE pAccessMode);
        [DllImport(DLL)] public static extern int GXGetIntValue(IntPtr hPort, string pszName, ref GX_INT_VALUE pstIntValue);
        [DllImport(DLL)] public static extern int GXSetIntValue(IntPtr hPort, string pszName, long i64Value);
        [DllImport(DLL)] public static extern int GXGetFloatValue(IntPtr hPort, string pszName, ref GX_FLOAT_VALUE pstFloatValue);
        [DllImport(DLL)] public static extern int GXSetFloatValue(IntPtr hPort, string pszName, double dValue);
        [DllImport(DLL)] public static extern int GXGetEnumValue(IntPtr hPort, string pszName, ref GX_ENUM_VALUE pstEnumValue);
        [DllImport(DLL)] public static extern int GXSetEnumValue(IntPtr hPort, string pszName, long i64Value);
        [DllImport(DLL)] public static extern int GXSetEnumValueByString(IntPtr hPort, string pszName, string pszValue);
        /// <summary>
        /// The bool crosses as a 4-byte Win32 BOOL by default, by reference as well as by value.
        /// </summary>
        [DllImport(DLL)] public static extern int GXGetBoolValue(IntPtr hPort, string pszName, ref bool pbValue);
        [DllImport(DLL)] public static extern int GXSetBoolValue(IntPtr hPort, string pszName, bool bValue);
        [DllImport(DLL)] public static extern int GXGetStringValue(IntPtr hPort, string pszName, ref GX_STRING_VALUE pstStringValue);
        [DllImport(DLL)] public static extern int GXSetStringValue(IntPtr hPort, string pszName, string pszValue);
        [DllImport(DLL)] public static extern int GXSetCommandValueEx(IntPtr hPort, string pszName);
        /// <summary>
        /// pnSize passes by reference in GXGetRegisterLength and GXGetRegisterValue alike, while
        /// GXSetRegisterValue takes the size by value.
        /// </summary>
        [DllImport(DLL)] public static extern int GXGetRegisterLength(IntPtr hPort, string pszName, ref ulong pnSize);
        [DllImport(DLL)] public static extern int GXGetRegisterValue(IntPtr hPort, string pszName, byte[] pBuffer, ref ulong pnSize);
        [DllImport(DLL)] public static extern int GXSetRegisterValue(IntPtr hPort, string pszName, byte[] pBuffer, ulong nSize);
        /// <summary>
        /// The delegate reaches native code as a function pointer. The managed delegate object must
        /// stay referenced while the callback is registered, or the garbage collector can reclaim
        /// it. The same holds for the capture, offline, disconnect and reconnect callbacks below.
        /// </summary>
        [DllImport(DLL)] public static extern int GXRegisterFeatureCallbackByString(IntPtr hPort, IntPtr pUserParam, GXFeatureCallBackByString callBackFun, string pszName, ref IntPtr phCallback);
        [DllImport(DLL)] public static extern int GXUnregisterFeatureCallbackByString(IntPtr hPort, string pszName, IntPtr hCallback);
        [DllImport(DLL)] public static extern int GXReadPort(IntPtr hPort, ulong ui64Address, IntPtr pBuffer, ref ulong piSize);
        [DllImport(DLL)] public static extern int GXWritePort(IntPtr hPort, ulong ui64Address, IntPtr pBuffer, ref ulong piSize);
        [DllImport(DLL)] public static extern int GXReadPortStacked(IntPtr hPort, GX_REGISTER_STACK_ENTRY[] pEntries, ref ulong piNumEntries);
        [DllImport(DLL)] public static extern int GXWritePortStacked(IntPtr hPort, GX_REGISTER_STACK_ENTRY[] pEntries, ref ulong piNumEntries);
        [DllImport(DLL)] public static extern int GXFeatureSave(IntPtr hPort, string pszFilePath);
        [DllImport(DLL)] public static extern int GXFeatureLoad(IntPtr hPort, string pszFilePath, bool bVerify);
        /// <summary>
        /// The W variants marshal the path as UTF-16 through CharSet.Unicode; the plain ones use
        /// the default ANSI set.
        /// </summary>
        [DllImport(DLL, CharSet = CharSet.Unicode)] public static extern int GXFeatureSaveW(IntPtr hPort, string pszFilePath);
        [DllImport(DLL, CharSet = CharSet.Unicode)] public static extern int GXFeatureLoadW(IntPtr hPort, string pszFilePath, bool bVerify);
        /// <summary>
        /// Configuration files take a device handle, while GXFeatureSave and GXFeatureLoad take a
        /// port handle.
        /// </summary>
        [DllImport(DLL)] public static extern int GXExportConfigFile(IntPtr hDevice, string pszFilePath);
        [DllImport(DLL)] public static extern int GXImportConfigFile(IntPtr hDevice, string pszFilePath, bool bVerify);
        [DllImport(DLL, CharSet = CharSet.Unicode)] public static extern int GXExportConfigFileW(IntPtr hDevice, string pszFilePath);
        [DllImport(DLL, CharSet = CharSet.Unicode)] public static extern int GXImportConfigFileW(IntPtr hDevice, string pszFilePath, bool bVerify);

        [DllImport(DLL)] public static extern int GXStartGrab(IntPtr hStream);
        [DllImport(DLL)] public static extern int GXStopGrab(IntPtr hStream);
        [DllImport(DLL)] public static extern int GXGetPayLoadSize(IntPtr hStream, ref uint punPayLoadSize);
        [DllImport(DLL)] public static extern int GXSetAcqusitionBufferNumber(IntPtr hDevice, ulong nBufferNum);
        [DllImport(DLL)] public static extern int GXGetOptimalPacketSize(IntPtr hDevice, ref uint punPacketSize);
        [DllImport(DLL)] public static extern int GXFlushQueue(IntPtr hDevice);
        /// <summary>
        /// The caller's GX_FRAME_DATA is filled through the reference, waiting up to nTimeout.
        /// </summary>
        [DllImport(DLL)] public static extern int GXGetImage(IntPtr hDevice, ref GX_FRAME_DATA pFrameData, uint nTimeout);
        /// <summary>
        /// GXDQBuf hands out a frame buffer pointer through ppFrameBuffer and GXQBuf takes one
        /// back, the pairing IFrameData's ownership rule rests on.
        /// </summary>
        [DllImport(DLL)] public static extern int GXDQBuf(IntPtr hDevice, ref IntPtr ppFrameBuffer, uint nTimeOut);
        [DllImport(DLL)] public static extern int GXQBuf(IntPtr hDevice, IntPtr pFrameBuffer);
        [DllImport(DLL)] public static extern int GXRegisterBuffer(IntPtr hDevice, IntPtr pBuffer, uint nSize, IntPtr pUserParam);
        [DllImport(DLL)] public static extern int GXUnRegisterBuffer(IntPtr hDevice, IntPtr pBuffer);
        [DllImport(DLL)] public static extern int GXRegisterCaptureCallback(IntPtr hDevice, IntPtr pUserParam, GXCaptureCallBack callBackFun);
        [DllImport(DLL)] public static extern int GXUnregisterCaptureCallback(IntPtr hDevice);

        /// <summary>
        /// Only the offline callback returns a handle for unregistering; disconnect and reconnect
        /// are unregistered by device handle alone.
        /// </summary>
        [DllImport(DLL)] public static extern int GXRegisterDeviceOfflineCallback(IntPtr hDevice, IntPtr pUserParam, GXDeviceOfflineCallBack callBackFun, ref IntPtr phCallback);
        [DllImport(DLL)] public static extern int GXUnregisterDeviceOfflineCallback(IntPtr hDevice, IntPtr hCallback);
        [DllImport(DLL)] public static extern int GXRegisterDeviceDisconnectCallback(IntPtr hDevice, IntPtr pUserParam, GXDeviceDisconnectCallBack callBackFun);
        [DllImport(DLL)] public static extern int GXUnregisterDeviceDisconnectCallback(IntPtr hDevice);
        [DllImport(DLL)] public static extern int GXRegisterDeviceReconnectCallback(IntPtr hDevice, IntPtr pUserParam, GXDeviceReconnectCallBack callBackFun);
        [DllImport(DLL)] public static extern int GXUnregisterDeviceReconnectCallback(IntPtr hDevice);
        [DllImport(DLL)] public static extern int GXFlushEvent(IntPtr hDevice);
        [DllImport(DLL)] public static extern int GXGetEventNumInQueue(IntPtr hDevice, ref uint pnEventNum);
    }
}
