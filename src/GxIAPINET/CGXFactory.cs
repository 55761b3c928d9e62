/*
 * Keeps one shared factory that starts and stops the native camera library and caches what the
 * last device enumeration found. Each UpdateDeviceList variant clears the caches and asks the
 * library to enumerate. It then walks every interface by 1-based index, reading its handle and the
 * devices under it into m_listGXInterface, m_listGXInterfaceInfo and m_listGxDeviceInfo.
 * OpenDeviceByMAC, BySN and ByUserID find a device in those caches before opening it, while
 * OpenDeviceByIP opens first and falls back to reading the device's own features. Opened devices
 * are recorded in m_listGxDeviceOpened so Uninit can close them, and m_objLockManager guards the
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace GxIAPINET
{
    /// <summary>
    /// Used as a singleton through GetInstance, but the constructor is public, so any other
    /// instance would have its own caches and init flag.
    /// </summary>
    internal class CGXFactory : IGXFactory
    {
        /// <summary>
        /// Created lazily by GetInstance and shared by every caller of it.
        /// </summary>
        private static CGXFactory ms_objCGXFactory = null;
        /// <summary>
        /// Serialises creation of the shared instance only; list access uses m_objLockManager
        /// instead.
        /// </summary>
        private static object ms_objLocker = new object();

        /// <summary>
        /// Set by Init and cleared by Uninit; __CheckInit throws while it is false.
        /// </summary>
        private bool m_bIsInit;
        /// <summary>
        /// Guards the four lists below; Monitor locks are re-entrant, so __CloseAllDevice can hold
        /// it while a Close call that reaches RemoveDevice on the same thread takes it again.
        /// </summary>
        private object m_objLockManager = new Object();
        /// <summary>
        /// Device info from the last enumeration across all interfaces; searched by the
        /// OpenDeviceBy methods and copied out by the UpdateDeviceList variants.
        /// </summary>
        private List<IGXDeviceInfo> m_listGxDeviceInfo = new List<IGXDeviceInfo>();
        /// <summary>
        /// Interfaces from the last enumeration in native index order, so GetInterface(n) returns
        /// element n-1.
        /// </summary>
        private List<CGXInterface> m_listGXInterface = new List<CGXInterface>();
        /// <summary>
        /// Interface info filled in the same loop as m_listGXInterface and returned by
        /// GetAllInterfaceInfo.
        /// </summary>
        private List<IGXInterfaceInfo> m_listGXInterfaceInfo = new List<IGXInterfaceInfo>();
        /// <summary>
        /// Devices handed out by the OpenDeviceBy methods; RemoveDevice drops entries and Uninit
        /// closes whatever is left.
        /// </summary>
        private List<IGXDevice> m_listGxDeviceOpened = new List<IGXDevice>();

        public CGXFactory() { }

        ~CGXFactory() 
        {
        }

        //获取工厂对象
        public static CGXFactory GetInstance()
        {
            // Double-checked: the outer test skips the lock once the instance exists, and the
            // inner one stops two threads that both saw null from each creating an instance.
            if (ms_objCGXFactory == null)
            {
                lock (ms_objLocker)
                {
                    if (ms_objCGXFactory == null)
                    {
                        ms_objCGXFactory = new CGXFactory();
                    }
                }
            }
            return ms_objCGXFactory;
        }

        //是否已初始化
        public bool IsInit()
        {
            return m_bIsInit;
        }

        //初始化Library
        public override void Init()
        {
            // Repeated Init calls do nothing, and the flag is set only after CheckGxErrorCode
            // returns for GXInitLib, so a failed start leaves the factory uninitialised.
            if (m_bIsInit == false)
            {
                ErrorHelper.CheckGxErrorCode(GxIAPI.GXInitLib());
                m_bIsInit = true;
            }
        }

        //反初始化Library
        public override void Uninit()
        {
            if (m_bIsInit == true)
            {
                //关闭打开的device
                __CloseAllDevice();
                lock (m_objLockManager)
                {
                    m_listGxDeviceInfo.Clear();
                    m_listGXInterface.Clear();
                    m_listGXInterfaceInfo.Clear();
                }

                ErrorHelper.CheckGxErrorCode(GxIAPI.GXCloseLib());
                // Cleared only after GXCloseLib is checked; a later Init then starts the library
                // again.
                m_bIsInit = false;
            }
        }
        //设置日志类型
        public override void SetLogType(uint emLogType)
        {
            __CheckInit();
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXSetLogType(emLogType));
        }
        //获取日志类型
        public override void GetLogType(ref uint emLogType)
        {
            __CheckInit();
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetLogType(ref emLogType));
        }
        //更新所有设备列表
        public override void UpdateDeviceList(uint nTimeout, List<IGXDeviceInfo> listDeviceInfo)
        {
            __CheckInit();
            // The caller must pass an empty, non-null list to receive results; a non-empty list is
            // rejected with the same status as null.
            if (listDeviceInfo == null || listDeviceInfo.Count != 0)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "listDeviceInfo is null");
            }
            lock (m_objLockManager)
            {
                // Caches are emptied before enumerating, so if the native call fails or finds
                // nothing, no devices or interfaces stay cached and OpenDeviceByMAC, BySN and
                // ByUserID return null.
                m_listGxDeviceInfo.Clear();
                m_listGXInterfaceInfo.Clear();
                m_listGXInterface.Clear();

                uint numDevices = 0;
                ErrorHelper.CheckGxErrorCode(GxIAPI.GXUpdateDeviceList(ref numDevices, nTimeout));
                // With zero devices the interfaces are not walked at all and listDeviceInfo stays
                // empty.
                if (numDevices < 1) return;

                // __UpdateInterface fills m_listGxDeviceInfo, which __UpdateDeviceInfo then
                // appends to the caller's list, so this order must stay.
                __UpdateInterface();
                __UpdateDeviceInfo(ref listDeviceInfo);
            }

        }
        //更新所有设备列表，包含所有GEV\U3V\CAMERALINK设备
        public override void UpdateAllDeviceList(uint nTimeout, List<IGXDeviceInfo> listDeviceInfo)
        {
            __CheckInit();
            if (listDeviceInfo == null || listDeviceInfo.Count != 0)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "Invalid param");
            }

            lock (m_objLockManager)
            {
                m_listGxDeviceInfo.Clear();
                m_listGXInterfaceInfo.Clear();
                m_listGXInterface.Clear();

                uint numDevices = 0;
                // Same sequence as UpdateDeviceList, only the enumeration goes through
                // GXUpdateAllDeviceList.
                ErrorHelper.CheckGxErrorCode(GxIAPI.GXUpdateAllDeviceList(ref numDevices, nTimeout));
                if (numDevices < 1) return;

                __UpdateInterface();
                __UpdateDeviceInfo(ref listDeviceInfo);
            }
        }
        //发送动作命令
        public override void GigEIssueActionCommand(uint deviceKey, uint groupKey, uint groupMask, string pBroadcastAddress, string pSpecialAddress, uint timeoutMs, ref uint pNumResults, nint pResults)
        {
            __CheckInit();
            // Arguments reach the native call unchanged; pNumResults is passed by reference so the
            // call can write a count back.
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGigEIssueActionCommand(deviceKey, groupKey, groupMask, pBroadcastAddress, pSpecialAddress, timeoutMs, ref pNumResults, pResults));
        }
        //发送定时动作命令
        public override void GigEIssueScheduledActionCommand(uint deviceKey, uint groupKey, uint groupMask, ulong actiontimeNs, string pBroadcastAddress, string pSpecialAddress, uint timeoutMs, ref uint pNumResults, nint pResults)
        {
            __CheckInit();
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGigEIssueScheduledActionCommand(deviceKey, groupKey, groupMask, actiontimeNs, pBroadcastAddress, pSpecialAddress, timeoutMs, ref pNumResults, pResults));
        }
        //通过指定设备IP打开设备
        public override IGXDevice OpenDeviceByIP(string strIP, GX_ACCESS_MODE emAccessMode)
        {
            __CheckInit();
            if (String.IsNullOrEmpty(strIP))
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "IP is null or empty");
            }

            lock (m_objLockManager)
            {
                CGXDevice cGXDevice = null;
                CGXInterface cGXInterface = null;

                nint pInterfaceHandle = IntPtr.Zero;
                nint pDevHandle = IntPtr.Zero;

                //打开设备
                GX_OPEN_PARAM cOpenPara = new GX_OPEN_PARAM();
                cOpenPara.accessMode = emAccessMode;
                cOpenPara.openMode = GX_OPEN_MODE.GX_OPEN_IP;
                cOpenPara.pszContent = strIP;
                // The device is opened before the cache is searched, so this works without a prior
                // UpdateDeviceList; the cache only supplies an interface and existing device info.
                ErrorHelper.CheckGxErrorCode(GxIAPI.GXOpenDevice(ref cOpenPara, ref pDevHandle));

                // When a cached entry matches the IP, that entry is reused. The interface comes
                // from matching the device's parent handle against the cached interfaces. If
                // nothing matches, cGXInterface stays null, and if several match, the last one wins.
                foreach (CGXDeviceInfo info in m_listGxDeviceInfo)
                {
                    // Comparison is exact, case-sensitive string equality against the IP as
                    // cached.
                    if (info.GetIP() == strIP)
                    {
                        pInterfaceHandle = __GetInterfaceHandle(pDevHandle);
                        foreach (CGXInterface objInterface in m_listGXInterface)
                        {
                            if (pInterfaceHandle == objInterface.GetHandle())
                            {
                                cGXInterface = objInterface;
                            }
                        }
                        cGXDevice = new CGXDevice(pDevHandle, cGXInterface, info);
                        m_listGxDeviceOpened.Add(cGXDevice);
                        return cGXDevice;
                    }
                }

                //未找到
                GEV_DEVICE_INFO_INTERNAL cDeviceInfo = new GEV_DEVICE_INFO_INTERNAL();
                // A failed read closes the device again, so it is not left open with no object.
                try
                {
                    __UpdateDeviceInfo(pDevHandle, ref cDeviceInfo, emAccessMode);
                }
                catch (Exception)
                {
                    GxIAPI.GXCloseDevice(pDevHandle);
                    throw;
                }

                // The info starts from an empty full-info struct and is then overwritten with the
                // GEV fields read above; this device gets no interface object.
                CGXDeviceInfo cGXDeviceInfo = new CGXDeviceInfo(new GX_FULL_DEVICE_INFO());
                cGXDeviceInfo.SetDeviceInfo(cDeviceInfo);
                cGXDevice = new CGXDevice(pDevHandle, null, cGXDeviceInfo);
                m_listGxDeviceOpened.Add(cGXDevice);
                return cGXDevice;
            }
        }
        //通过指定设备MAC地址打开设备
        public override IGXDevice OpenDeviceByMAC(string strMAC, GX_ACCESS_MODE emAccessMode)
        {
            __CheckInit();
            if (String.IsNullOrEmpty(strMAC))
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "MAC is null or empty");
            }

            lock (m_objLockManager)
            {
                CGXDevice cGXDevice = null;
                // Unlike OpenDeviceByIP, nothing is opened unless the cache holds a matching MAC,
                // so an UpdateDeviceList call must come first.
                foreach (IGXDeviceInfo info in m_listGxDeviceInfo)
                {
                    if (info.GetMAC() == strMAC)
                    {
                        nint pDevHandle = IntPtr.Zero;
                        GX_OPEN_PARAM cOpenPara = new GX_OPEN_PARAM();
                        cOpenPara.accessMode = emAccessMode;
                        cOpenPara.openMode = GX_OPEN_MODE.GX_OPEN_MAC;
                        cOpenPara.pszContent = strMAC;
                        // If CheckGxErrorCode throws, the exception leaves before anything is
                        // added to m_listGxDeviceOpened.
                        ErrorHelper.CheckGxErrorCode(GxIAPI.GXOpenDevice(ref cOpenPara, ref pDevHandle));

                        CGXInterface cGXInterface = null;
                        // A failed parent lookup yields IntPtr.Zero, which leaves cGXInterface
                        // null unless a cached interface has a zero handle; when several match,
                        // the last one wins.
                        nint pInterfaceHandle = __GetInterfaceHandle(pDevHandle);
                        foreach (CGXInterface objInterface in m_listGXInterface)
                        {
                            if (pInterfaceHandle == objInterface.GetHandle())
                            {
                                cGXInterface = objInterface;
                            }
                        }

                        cGXDevice = new CGXDevice(pDevHandle, cGXInterface, info);
                        m_listGxDeviceOpened.Add(cGXDevice);
                        // Only the first cached entry with this MAC is opened.
                        break;
                    }
                }
                // null when no cached entry matched.
                return cGXDevice;
            }
        }
        //通过指定设备SN地址打开设备
        public override IGXDevice OpenDeviceBySN(string strSN, GX_ACCESS_MODE emAccessMode)
        {
            __CheckInit();
            if (String.IsNullOrEmpty(strSN))
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "SN is null or empty");
            }

            lock (m_objLockManager)
            {
                CGXDevice cGXDevice = null;
                foreach (IGXDeviceInfo info in m_listGxDeviceInfo)
                {
                    // Same flow as OpenDeviceByMAC, keyed on the serial number and opened with
                    // GX_OPEN_SN.
                    if (info.GetSN() == strSN)
                    {
                        nint pDevHandle = IntPtr.Zero;
                        GX_OPEN_PARAM cOpenPara = new GX_OPEN_PARAM();
                        cOpenPara.accessMode = emAccessMode;
                        cOpenPara.openMode = GX_OPEN_MODE.GX_OPEN_SN;
                        cOpenPara.pszContent = strSN;
                        ErrorHelper.CheckGxErrorCode(GxIAPI.GXOpenDevice(ref cOpenPara, ref pDevHandle));

                        CGXInterface cGXInterface = null;
                        nint pInterfaceHandle = __GetInterfaceHandle(pDevHandle);
                        foreach (CGXInterface objInterface in m_listGXInterface)
                        {
                            if (pInterfaceHandle == objInterface.GetHandle())
                            {
                                cGXInterface = objInterface;
                            }
                        }

                        cGXDevice = new CGXDevice(pDevHandle, cGXInterface, info);
                        m_listGxDeviceOpened.Add(cGXDevice);
                        break;
                    }
                }
                return cGXDevice;
            }
        }
        //通过指定设备自定义ID打开设备
        public override IGXDevice OpenDeviceByUserID(string strUserID, GX_ACCESS_MODE emAccessMode)
        {
            __CheckInit();
            if (String.IsNullOrEmpty(strUserID))
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "UserId is null or empty");
            }

            lock (m_objLockManager)
            {
                CGXDevice cGXDevice = null;
                foreach (IGXDeviceInfo info in m_listGxDeviceInfo)
                {
                    // Same flow as OpenDeviceByMAC, keyed on the user ID and opened with
                    // GX_OPEN_USERID.
                    if (info.GetUserID() == strUserID)
                    {
                        nint pDevHandle = IntPtr.Zero;
                        GX_OPEN_PARAM cOpenPara = new GX_OPEN_PARAM();
                        cOpenPara.accessMode = emAccessMode;
                        cOpenPara.openMode = GX_OPEN_MODE.GX_OPEN_USERID;
                        cOpenPara.pszContent = strUserID;
                        ErrorHelper.CheckGxErrorCode(GxIAPI.GXOpenDevice(ref cOpenPara, ref pDevHandle));

                        CGXInterface cGXInterface = null;
                        nint pInterfaceHandle = __GetInterfaceHandle(pDevHandle);
                        foreach (CGXInterface objInterface in m_listGXInterface)
                        {
                            if (pInterfaceHandle == objInterface.GetHandle())
                            {
                                cGXInterface = objInterface;
                            }
                        }

                        cGXDevice = new CGXDevice(pDevHandle, cGXInterface, info);
                        m_listGxDeviceOpened.Add(cGXDevice);
                        break;
                    }
                }
                return cGXDevice;
            }
        }
        //移除已打开设备
        public void RemoveDevice(IGXDevice objIGXDevice)
        {
            lock (m_objLockManager)
            {
                // The break right after Remove is required, because continuing a foreach over a
                // List after changing it throws InvalidOperationException; only the first entry
                // that Equals the argument is removed.
                foreach (IGXDevice objDevice in m_listGxDeviceOpened)
                {
                    if (objDevice.Equals(objIGXDevice))
                    {
                        m_listGxDeviceOpened.Remove(objDevice);
                        break;
                    }
                }
            }
        }
        //配置设备的网络信息 
        public override void GigEIpConfiguration(string strDeviceMacAddress, GX_IP_CONFIGURE_MODE emIpConfigMode, string strIpAddress, string strSubnetMask, string strDefaultGateway, string strUserID)
        {
            __CheckInit();
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGigEIpConfiguration(strDeviceMacAddress, emIpConfigMode, strIpAddress, strSubnetMask, strDefaultGateway, strUserID));
        }
        //强制为设备配置 IP 信息 
        public override void GigEForceIp(string strDeviceMacAddress, string strIpAddress, string strSubnetMask, string strDefaultGateway)
        {
            __CheckInit();
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGigEForceIp(strDeviceMacAddress, strIpAddress, strSubnetMask, strDefaultGateway));
        }
        //重启设备
        public override void GigEResetDevice(string strDeviceMacAddress, GX_RESET_DEVICE_MODE ui32FeatureInfo)
        {
            __CheckInit();
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGigEResetDevice(strDeviceMacAddress, ui32FeatureInfo));
        }
        //更新所有设备列表
        public override IGXDeviceInfo[] UpdateDeviceList(uint nTimeout)
        {
            // A fresh list meets the empty-list rule of the overload it calls, and an empty array
            // comes back when no device is found.
            List<IGXDeviceInfo> listDeviceInfo = new List<IGXDeviceInfo>();
            UpdateDeviceList(nTimeout, listDeviceInfo);
            return listDeviceInfo.ToArray();
        }

        // 创建图像格式转化类
        public override IGXImageFormatConvert CreateImageFormatConvert()
        {
            __CheckInit();
            return new CGXImageFormatConvert();
        }
        // 创建图像特殊功能类
        public override IGXImageSpecialFunction CreateImageSpecialFunction()
        {
            __CheckInit();
            return new CGXImageSpecialFunction();
        }
        //更新所有设备列表，包含所有GEV\U3V\CAMERALINK设备
        public override void UpdateAllDeviceListEx(ulong nTLType, uint nTimeout, List<IGXDeviceInfo> listDeviceInfo)
        {
            __CheckInit();
            if (listDeviceInfo == null || listDeviceInfo.Count != 0)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "Invalid param");
            }
            lock (m_objLockManager)
            {
                m_listGxDeviceInfo.Clear();
                m_listGXInterfaceInfo.Clear();
                m_listGXInterface.Clear();
                uint numDevices = 0;
                // nTLType is passed straight to the native enumeration; everything else matches
                // UpdateDeviceList.
                ErrorHelper.CheckGxErrorCode(GxIAPI.GXUpdateAllDeviceListEx(nTLType, ref numDevices, nTimeout));
                if (numDevices < 1) return;
                __UpdateInterface();
                __UpdateDeviceInfo(ref listDeviceInfo);
            }
        }
        //获取所有接口的信息
        public override void GetAllInterfaceInfo(List<IGXInterfaceInfo> vectorInterfaceInfo)
        {
            __CheckInit();
            if (vectorInterfaceInfo == null)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "Invalid param");
            }
            // Null and non-empty lists give different messages but the same status.
            if (vectorInterfaceInfo.Count != 0)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "vectorInterfaceInfo is not empty");
            }
            lock (m_objLockManager)
            {
                // Returns what the last enumeration cached without asking the library again, so it
                // is empty before any update and after Uninit.
                vectorInterfaceInfo.AddRange(m_listGXInterfaceInfo);
            }
        }
        //通过索引获取对应的接口的句柄
        public override IGXInterface GetInterface(uint nIndex)
        {
            __CheckInit();
            lock (m_objLockManager)
            {
                int iCount = m_listGXInterface.Count;
                // The index is 1-based, so the valid range is 1..Count. For example, with 2
                // interfaces, 1 and 2 are accepted and 0 or 3 throw. The count is read under the
                // same lock as the list.
                if (nIndex <= 0 || nIndex > iCount)
                {
                    throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, "nIndex out of range");
                }
                return m_listGXInterface[(int)nIndex - 1];
            }
        }
        // 创建图像处理类
        public override IGXImageProcess CreateImageProcess()
        {
            __CheckInit();
            return new CGXImageProcess();
        }

        //更新接口 CGXInterface
        private void __UpdateInterface()
        {
            // All three caches are cleared again here, so the rebuild starts from nothing.
            m_listGXInterfaceInfo.Clear();
            m_listGXInterface.Clear();
            m_listGxDeviceInfo.Clear();
            uint numIfaces = 0;
            // Interfaces are addressed 1-based in the native calls: for numIfaces of 3 the loop
            // asks for 1, 2 and 3.
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetInterfaceNum(ref numIfaces));
            for (uint i = 0; i < numIfaces; i++)
            {
                //interface special info
                GX_INTERFACE_SPECIAL_INFO stInterfaceSpecialInfo = new GX_INTERFACE_SPECIAL_INFO();
                ErrorHelper.CheckGxErrorCode(GxIAPI.GxGetInterfaceSpecialInfo(i + 1, ref stInterfaceSpecialInfo));

                //interface
                nint pHandle = IntPtr.Zero;
                ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetInterfaceHandle(i + 1, ref pHandle));
                CGXInterfaceInfo cInterfaceInfo = new CGXInterfaceInfo(stInterfaceSpecialInfo);
                m_listGXInterfaceInfo.Add(cInterfaceInfo);
                CGXInterface cGXInterface = new CGXInterface(cInterfaceInfo, pHandle);

                // Device info is attached to the interface object before the object is stored.
                __UpdateDeviceInfoByInterface(cGXInterface, pHandle);

                m_listGXInterface.Add(cGXInterface);
            }
        }

        //更新接口下的设备信息
        private void __UpdateDeviceInfoByInterface(CGXInterface cGXInterface, nint pInterfaceHandle)
        {
            uint numDevices = 0;
            // First call, with a null buffer, only to get the number of devices.
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetInterfaceDeviceList(pInterfaceHandle, IntPtr.Zero, ref numDevices));
            // An interface with no devices allocates nothing.
            if (numDevices == 0)
            {
                return;
            }

            int nInfoSize = Marshal.SizeOf(typeof(GX_FULL_DEVICE_INFO));
            // One block holding numDevices structs back to back; for 3 devices of S bytes each it
            // is 3·S bytes.
            nint pDeviceInfo = Marshal.AllocHGlobal(nInfoSize * (int)numDevices);
            // numDevices is passed by reference again, so this call can update the count the loop
            // then uses.
            int status = GxIAPI.GXGetInterfaceDeviceList(pInterfaceHandle, pDeviceInfo, ref numDevices);
            if (status != (int)GX_STATUS_LIST.GX_STATUS_SUCCESS)
            {
                // On failure the block is freed before the status goes to CheckGxErrorCode.
                Marshal.FreeHGlobal(pDeviceInfo);
                ErrorHelper.CheckGxErrorCode(status);
            }

            for (int i = 0; i < numDevices; i++)
            {
                // Element i starts at offset nInfoSize*i, so with 3 devices the reads are at 0, S
                // and 2S; each struct is copied into managed memory before the block is freed.
                GX_FULL_DEVICE_INFO stDeviceInfo = (GX_FULL_DEVICE_INFO)Marshal.PtrToStructure(pDeviceInfo + nInfoSize * i, typeof(GX_FULL_DEVICE_INFO));
                CGXDeviceInfo cGXDeviceInfo = new CGXDeviceInfo(stDeviceInfo);
                cGXDeviceInfo.SetInterface(cGXInterface);
                m_listGxDeviceInfo.Add(cGXDeviceInfo);
                // Each device info is recorded both in the factory's flat list and under its own
                // interface.
                cGXInterface.AddUpdateDeviceInfo(cGXDeviceInfo);
            }
            Marshal.FreeHGlobal(pDeviceInfo);
        }

        //获取interface句柄
        private nint __GetInterfaceHandle(nint pDeviceHandle)
        {
            nint pInterfaceHandle = IntPtr.Zero;
            // Failure is not thrown here; callers get IntPtr.Zero and end up with no interface for
            // the device.
            if (GxIAPI.GXGetParentInterfaceFromDev(pDeviceHandle, ref pInterfaceHandle) != (int)GX_STATUS_LIST.GX_STATUS_SUCCESS)
            {
                return IntPtr.Zero;
            }


            return pInterfaceHandle;
        }

        //更新列表
        private void __UpdateDeviceInfo(ref List<IGXDeviceInfo> listDeviceInfo)
        {
            // Appends references to the cached info objects, so the caller and the cache share the
            // same objects.
            listDeviceInfo.AddRange(m_listGxDeviceInfo);
        }

        //更新对应设备对应interface信息
        private void __UpdateDeviceInfo(nint pDeviceHandle, ref GEV_DEVICE_INFO_INTERNAL stDeviceInfo, GX_ACCESS_MODE emAccessMode)
        {
            nint pfeatureHandle = IntPtr.Zero;

            // Features are read through the device's local feature handle; each Get...Feature call
            // checks that the name exists and has the expected type, and throws otherwise.
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetLocalDeviceHandleFromDev(pDeviceHandle, ref pfeatureHandle));
            CGXFeatureControl cGXFeatureControl = new CGXFeatureControl(pfeatureHandle);
            stDeviceInfo.chVendorName = cGXFeatureControl.GetStringFeature("DeviceVendorName").GetValue();
            stDeviceInfo.chModelName = cGXFeatureControl.GetStringFeature("DeviceModelName").GetValue();
            stDeviceInfo.chSerialNumber = cGXFeatureControl.GetStringFeature("DeviceSerialNumber").GetValue();
            stDeviceInfo.chDisplayName = cGXFeatureControl.GetStringFeature("DeviceDisplayName").GetValue();
            stDeviceInfo.chDeviceID = cGXFeatureControl.GetStringFeature("DeviceID").GetValue();
            // DeviceUserID is optional: it is read only when implemented and readable, and
            // otherwise the field keeps its default.
            if (cGXFeatureControl.IsImplemented("DeviceUserID") && cGXFeatureControl.IsReadable("DeviceUserID"))
            {
                stDeviceInfo.chUserDefinedName = cGXFeatureControl.GetStringFeature("DeviceUserID").GetValue();
            }
            // The access status is not queried, and the device class is set to GEV without asking
            // the device.
            stDeviceInfo.accessStatus = GX_ACCESS_STATUS.GX_ACCESS_STATUS_UNKNOWN;
            stDeviceInfo.emDevType = GX_DEVICE_CLASS_LIST.GX_DEVICE_CLASS_GEV;
            // Integer feature values are cast from long to ulong.
            stDeviceInfo.nMacAddress = (ulong)cGXFeatureControl.GetIntFeature("GevDeviceMACAddress").GetValue();
            stDeviceInfo.nCurrentIp = (ulong)cGXFeatureControl.GetIntFeature("GevDeviceIPAddress").GetValue();
            stDeviceInfo.nCurrentSubNetMask = (ulong)cGXFeatureControl.GetIntFeature("GevDeviceSubnetMask").GetValue();
            stDeviceInfo.nDefaultGateWay = (ulong)cGXFeatureControl.GetIntFeature("GevDeviceGateway").GetValue();

            GX_INTERFACE_SPECIAL_INFO stInterfaceSpecialInfo = new GX_INTERFACE_SPECIAL_INFO();
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetInterfaceInfoByDeviceHandle(pDeviceHandle, ref stInterfaceSpecialInfo));
            // Only the first entry of each interface address array is used.
            stDeviceInfo.nInterfaceIP = stInterfaceSpecialInfo.ifInfo.stGEVIFInfo.nIp[0];
            stDeviceInfo.nInterfaceSubMask = stInterfaceSpecialInfo.ifInfo.stGEVIFInfo.nSubNetMask[0];
            stDeviceInfo.nInterfaceGateWay = stInterfaceSpecialInfo.ifInfo.stGEVIFInfo.nGateWay[0];
            stDeviceInfo.nInterfaceMac = stInterfaceSpecialInfo.ifInfo.stGEVIFInfo.nMacAddress[0];
            // The description bytes are decoded as ASCII and the trailing NUL padding is trimmed.
            stDeviceInfo.chInterfaceDesc = System.Text.Encoding.ASCII.GetString(stInterfaceSpecialInfo.ifInfo.stGEVIFInfo.szDescription).TrimEnd('\0');
        }
        private void __CheckInit()
        {
            if (m_bIsInit == false)
            {
                // Thrown before Init has run and again after Uninit.
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_NOT_INIT_API, "Not init API");
            }
        }
        //关闭所以已打开的设备
        private void __CloseAllDevice()
        {
            lock (m_objLockManager)
            {
                // The loop ends only when the list is empty and never removes entries itself, so
                // it depends on each Close taking its device out of m_listGxDeviceOpened, as
                // RemoveDevice does; exceptions from Close are discarded.
                while (m_listGxDeviceOpened.Count > 0)
                {
                    IGXDevice objDev = m_listGxDeviceOpened[0];
                    try
                    {
                        objDev.Close();
                    }
                    catch (Exception ) { }
                }
                //确保列表中的设备对象清空
                m_listGxDeviceOpened.Clear();
            }
        }

        //创建平场矫正类
        public override IGXFlatFieldCorrection CreateFlatFieldCorrection()
        {
            __CheckInit();
            return new CGXFlatFieldCorrection();
        }
    }
}
