/*
 * Wraps one native feature handle and gives typed access to the device features reachable through
 * it. Every method that calls GxIAPI first runs __CheckHandle, which requires an initialised
 * library and a nonzero handle. Typed getters confirm that a feature is implemented and of the
 * requested type before returning a feature object built from the same handle and name. Callback
 * registration keeps each managed wrapper delegate in a list and maps the native callback handle
 * to its feature name, so unregistering can pass both back.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace GxIAPINET
{
    internal class CGXFeatureControl : IGXFeatureControl
    {
        //构造与析构函数
        public CGXFeatureControl(nint pHandle)
        {
            // A zero handle is accepted here but makes every later checked call throw.
            m_pHandle = pHandle;
        }
        /// <summary>
        /// The finalizer only zeroes the field and makes no native call.
        /// </summary>
        ~CGXFeatureControl()
        {
            m_pHandle = IntPtr.Zero;
        }
        //获取属性的名称列表
        public override void GetFeatureNameList(List<string> listFeatureNameList)
        {
            if (listFeatureNameList == null)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "param is null");
            }

            __CheckHandle();

            nint pFeatureInfo = IntPtr.Zero;
            uint numFeatures = 0;
            // The first call passes a null buffer only to learn the feature count.
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetFeatureNameList(m_pHandle, pFeatureInfo, ref numFeatures));

            //分配大小
            int size = Marshal.SizeOf(typeof(GX_FEATURE_NAME)) * (int)numFeatures;
            // No features means no allocation and nothing added to the list.
            if (size == 0)
            {
                return;
            }
            pFeatureInfo = Marshal.AllocHGlobal(size);
            if (pFeatureInfo == IntPtr.Zero)
            {
                throw new CGalaxyException(-15, "Memory allocate failed");
            }

            //获取属性名称列表
            GxIAPI.GXGetFeatureNameList(m_pHandle, pFeatureInfo, ref numFeatures);

            GX_FEATURE_NAME[] cFeatureNameList = new GX_FEATURE_NAME[numFeatures];
            //转化
            for (uint i = 0; i < numFeatures; i++)
            {
                // Entry i sits at offset i times the struct size, so 4 features of S bytes are
                // read at 0, S, 2S and 3S; names are appended after whatever the list already
                // holds, since it need not be empty.
                nint pFeature = new IntPtr(pFeatureInfo.ToInt64() + Marshal.SizeOf(typeof(GX_FEATURE_NAME)) * i);
                cFeatureNameList[i] = (GX_FEATURE_NAME)Marshal.PtrToStructure(pFeature, typeof(GX_FEATURE_NAME));
                listFeatureNameList.Add(cFeatureNameList[i].strFeatureName);
            }

            Marshal.FreeHGlobal(pFeatureInfo);
        }

        //获取属性类型
        public override GX_FEATURE_TYPE GetFeatureType(string strFeatureName)
        {
            __CheckHandle();
            GX_FEATURE_TYPE emType = default(GX_FEATURE_TYPE);
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetFeatureType(m_pHandle, strFeatureName, ref emType));
            return emType;
        }
        //判断某一属性是否已经实现
        public override bool IsImplemented(string strFeatureName)
        {
            __CheckHandle();
            GX_NODE_ACCESS_MODE emAccessMode = GX_NODE_ACCESS_MODE.GX_NODE_ACCESS_MODE_NI;
            emAccessMode = GX_NODE_ACCESS_MODE.GX_NODE_ACCESS_MODE_UNDEF;
            // Only GX_NODE_ACCESS_MODE_NI counts as unimplemented; any other mode the native call
            // reports, UNDEF included, returns true.
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetNodeAccessMode(m_pHandle, strFeatureName, ref emAccessMode));
            if (GX_NODE_ACCESS_MODE.GX_NODE_ACCESS_MODE_NI == emAccessMode)
            {
                return false;
            }
            return true;
        }
        //判断某一属性是否可读
        public override bool IsReadable(string strFeatureName)
        {
            __CheckHandle();
            GX_NODE_ACCESS_MODE emAccessMode = GX_NODE_ACCESS_MODE.GX_NODE_ACCESS_MODE_NI;
            emAccessMode = GX_NODE_ACCESS_MODE.GX_NODE_ACCESS_MODE_UNDEF;
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetNodeAccessMode(m_pHandle, strFeatureName, ref emAccessMode));
            // Readable means RO or RW; WO, NI and other modes give false.
            if (GX_NODE_ACCESS_MODE.GX_NODE_ACCESS_MODE_RO == emAccessMode ||
                GX_NODE_ACCESS_MODE.GX_NODE_ACCESS_MODE_RW == emAccessMode)
            {
                return true;
            }
            return false;
        }

        //判断某一属性是否可写
        public override bool IsWritable(string strFeatureName)
        {
            __CheckHandle();
            GX_NODE_ACCESS_MODE emAccessMode = GX_NODE_ACCESS_MODE.GX_NODE_ACCESS_MODE_NI;
            emAccessMode = GX_NODE_ACCESS_MODE.GX_NODE_ACCESS_MODE_UNDEF;
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetNodeAccessMode(m_pHandle, strFeatureName, ref emAccessMode));
            // Writable means WO or RW; RO, NI and other modes give false.
            if (GX_NODE_ACCESS_MODE.GX_NODE_ACCESS_MODE_WO == emAccessMode ||
               GX_NODE_ACCESS_MODE.GX_NODE_ACCESS_MODE_RW == emAccessMode)
            {
                return true;
            }
            return false;
        }
        // 获取整型属性
        public override IIntFeature GetIntFeature(string strFeatureName)
        {
            __CheckHandle();
            // Throws NOT_IMPLEMENTED for a missing feature and INVALID_CALL for a type mismatch;
            // each getter therefore makes an access-mode query and a type query before building
            // the object.
            __CheckFeature(strFeatureName, GX_FEATURE_TYPE.GX_FEATURE_INT);
            return new CIntFeature(m_pHandle, strFeatureName);
        }
        //获取浮点型属性
        public override IFloatFeature GetFloatFeature(string strFeatureName)
        {
            __CheckHandle();
            __CheckFeature(strFeatureName, GX_FEATURE_TYPE.GX_FEATURE_FLOAT);
            return new CFloatFeature(m_pHandle, strFeatureName);
        }
        //获取枚举型属性
        public override IEnumFeature GetEnumFeature(string strFeatureName)
        {
            __CheckHandle();
            __CheckFeature(strFeatureName, GX_FEATURE_TYPE.GX_FEATURE_ENUM);
            return new CEnumFeature(m_pHandle, strFeatureName);
        }
        //获取布尔型属性
        public override IBoolFeature GetBoolFeature(string strFeatureName)
        {
            __CheckHandle();
            __CheckFeature(strFeatureName, GX_FEATURE_TYPE.GX_FEATURE_BOOL);
            return new CBoolFeature(m_pHandle, strFeatureName);
        }
        //获取字符串型属性
        public override IStringFeature GetStringFeature(string strFeatureName)
        {
            __CheckHandle();
            __CheckFeature(strFeatureName, GX_FEATURE_TYPE.GX_FEATURE_STRING);
            return new CStringFeature(m_pHandle, strFeatureName);
        }
        //获取命令型属性
        public override ICommandFeature GetCommandFeature(string strFeatureName)
        {
            __CheckHandle();
            __CheckFeature(strFeatureName, GX_FEATURE_TYPE.GX_FEATURE_COMMAND);
            return new CCommandFeature(m_pHandle, strFeatureName);
        }
        //获取寄存器型属性
        public override IRegisterFeature GetRegisterFeature(string strFeatureName)
        {
            __CheckHandle();
            __CheckFeature(strFeatureName, GX_FEATURE_TYPE.GX_FEATURE_BUFFER);
            // Checked as GX_FEATURE_BUFFER, and this constructor takes the name before the handle,
            // the reverse of the other feature types.
            return new CRegisterFeature(strFeatureName, m_pHandle);
        }
        //注册相机属性回调函数
        public override GX_FEATURE_CALLBACK_HANDLE RegisterFeatureCallback(string strFeatureName, object objUserParam, FeatureDelegate delFeatureNotify)
        {
            __CheckHandle();

            //registerCallback内会使用GCHandle
            GCHandle gch = GCHandle.Alloc(this);
            //指向this的指针
            nint pUser = GCHandle.ToIntPtr(gch);

            //移动到CGXFeatureControl函数
            GXFeatureCallBackByString featureCallBackByString = new GXFeatureCallBackByString((strName, pUserParam) => __FeatureCallback(strName, objUserParam, delFeatureNotify));
            nint pCallbackHandle = IntPtr.Zero;
            // pCallbackHandle receives the native handle that identifies this registration.
            int status = GxIAPI.GXRegisterFeatureCallbackByString(m_pHandle, pUser, featureCallBackByString, strFeatureName, ref pCallbackHandle);

            // Freed before the status check, so it is released whether registration succeeded or
            // not.
            gch.Free();

            // On failure the wrapper is neither stored nor mapped.
            ErrorHelper.CheckGxErrorCode(status);

            //保持回调委托存活，防止被垃圾回收
            m_listFeatureCallBackByString.Add(featureCallBackByString);
            // Each registration's wrapper carries its own user parameter and delegate; its feature
            // name is kept by handle for UnregisterFeatureCallback.
            m_dicFeatureName[pCallbackHandle] = strFeatureName;
            // Wraps the native handle; UnregisterFeatureCallback casts it back to this type.
            return new CGX_FEATURE_CALLBACK_HANDLE(pCallbackHandle);
        }
        //注销属性回调函数
        public override void UnregisterFeatureCallback(GX_FEATURE_CALLBACK_HANDLE hCallback)
        {
            if (hCallback == null)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "GX_FEATURE_CALLBACK_HANDLE object is null");
            }
            __CheckHandle();
            // The cast throws InvalidCastException for any other GX_FEATURE_CALLBACK_HANDLE
            // subtype, and a handle not registered through this object looks up a null name.
            CGX_FEATURE_CALLBACK_HANDLE handlePtr = (CGX_FEATURE_CALLBACK_HANDLE)hCallback;

            // Uses the feature name that hCallback was registered for.
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXUnregisterFeatureCallbackByString(m_pHandle, m_dicFeatureName.GetValueOrDefault(handlePtr.GetHandle()), handlePtr.GetHandle()));
        }
        //读端口命令，从设备指定地址读取 buffer 类型数据
        public override void ReadPort(ulong uiAddress, byte[] buffer, uint piSize)
        {
            // Size is checked before the handle, so zero is rejected even before init.
            if (piSize == 0)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "Size should not be zero");
            }
            __CheckHandle();
            nint pBuffer = Marshal.AllocHGlobal((int)piSize);
            if (pBuffer == IntPtr.Zero)
            {
                throw new CGalaxyException(-15, "Memory allocate failed");
            }

            // The size travels as an in/out ulong; the count written back decides how many bytes
            // are copied, so buffer must hold at least that many or Marshal.Copy throws.
            ulong tempSize = (ulong)piSize;
            int status = GxIAPI.GXReadPort(m_pHandle, uiAddress, pBuffer, ref tempSize);
            if (status != (int)GX_STATUS_LIST.GX_STATUS_SUCCESS)
            {
                // Freed before the status is passed on.
                Marshal.FreeHGlobal(pBuffer);
                ErrorHelper.CheckGxErrorCode(status);
            }
            piSize = (uint)tempSize;
            Marshal.Copy(pBuffer, buffer, 0, (int)piSize);

            Marshal.FreeHGlobal(pBuffer);
        }
        //写端口命令，向设备指定地址写入 buffer 类型数据
        public override void WritePort(ulong uiAddress, byte[] buffer, uint piSize)
        {
            if (piSize == 0)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "Size should not be zero");
            }
            __CheckHandle();
            nint pBuffer = Marshal.AllocHGlobal((int)piSize);
            if (pBuffer == IntPtr.Zero)
            {
                throw new CGalaxyException(-15, "Memory allocate failed");
            }
            // Exactly piSize bytes are copied out of buffer, so it needs at least piSize elements.
            Marshal.Copy(buffer, 0, pBuffer, (int)piSize);
            ulong tempSize = (ulong)piSize;
            int status = GxIAPI.GXWritePort(m_pHandle, uiAddress, pBuffer, ref tempSize);

            // Freed before the status check, so the block is released on both paths.
            Marshal.FreeHGlobal(pBuffer);
            ErrorHelper.CheckGxErrorCode(status);
        }
        //读寄存器堆命令，连续读设备的多处寄存器域
        public override void ReadPortStacked(GX_REGISTER_STACK_ENTRY[] arrEntries, ref uint nNumEntries)
        {
            if (nNumEntries == 0 || arrEntries == null)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "GX_REGISTER_STACK_ENTRY object is null or has a size of zero");
            }

            __CheckHandle();
            // nNumEntries is an in/out count: widened to ulong for the native call and narrowed
            // back to whatever the call wrote.
            ulong tempNum = (ulong)nNumEntries;
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXReadPortStacked(m_pHandle, arrEntries, ref tempNum));
            nNumEntries = (uint)tempNum;
        }
        //写寄存器堆命令，连续写设备的多处寄存器域
        public override void WritePortStacked(GX_REGISTER_STACK_ENTRY[] arrEntries, ref uint nNumEntries)
        {
            if (nNumEntries == 0 || arrEntries == null)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "GX_REGISTER_STACK_ENTRY object is null or has a size of zero");
            }
            __CheckHandle();
            // Same in/out count handling as ReadPortStacked.
            ulong tempNum = (ulong)nNumEntries;
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXWritePortStacked(m_pHandle, arrEntries, ref tempNum));

            nNumEntries = (uint)tempNum;
        }
        //保存 UserSet1 或 UserSet2 有效属性参数到 xml 文件
        public override void FeatureSave(string strFilePath)
        {
            if (string.IsNullOrEmpty(strFilePath))
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "Path is null or empty");
            }
            __CheckHandle();
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXFeatureSave(m_pHandle, strFilePath));
        }
        //加载指定 xml 文件中的属性参数
        public override void FeatureLoad(string strFilePath)
        {
            if (string.IsNullOrEmpty(strFilePath))
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "Path is null or empty");
            }
            __CheckHandle();
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXFeatureLoad(m_pHandle, strFilePath, false));
        }
        //保存 UserSet1 或 UserSet2 有效属性参数到 xml 文件
        public override void FeatureSaveW(string strWFilePath)
        {
            if (string.IsNullOrEmpty(strWFilePath))
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "Path is null or empty");
            }
            __CheckHandle();
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXFeatureSaveW(m_pHandle, strWFilePath));
        }
        //加载指定 xml 文件中的属性参数
        public override void FeatureLoadW(string strWFilePath)
        {
            if (string.IsNullOrEmpty(strWFilePath))
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "Path is null or empty");
            }
            __CheckHandle();
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXFeatureLoadW(m_pHandle, strWFilePath, false));
        }
        /// <summary>
        /// Called from native code through a registration's wrapper. It forwards the name and that
        /// registration's user parameter to its delegate, and does nothing if none is set.
        /// </summary>
        private void __FeatureCallback(string strFeatureName, object objUserParam, FeatureDelegate featureCallBack)
        {
            if (featureCallBack != null)
            {
                featureCallBack(objUserParam, strFeatureName);
            }
        }
        private void __CheckHandle()
        {
            // Library initialisation is checked before the handle.
            ErrorHelper.CheckInit();
            if (m_pHandle == IntPtr.Zero)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_ERROR, "NULL pointer dereferenced");
            }
        }
        private void __CheckFeature(string strFeatureName, GX_FEATURE_TYPE type)
        {
            // Implementation is checked first, so an unimplemented feature reports NOT_IMPLEMENTED
            // rather than a type error.
            if (!IsImplemented(strFeatureName))
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_NOT_IMPLEMENTED, string.Format("{0} is unimplemented", strFeatureName));
            }

            if (GetFeatureType(strFeatureName) != type)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_CALL, string.Format("The type of \"{0}\" is not {1}", strFeatureName, type));
            }
        }
    
        /// <summary>
        /// Native feature handle shared by every method and passed into each feature object built
        /// here; protected, so subclasses share it.
        /// </summary>
        protected nint m_pHandle = IntPtr.Zero;
        /// <summary>
        /// Maps each native callback handle to the feature name it was registered with.
        /// </summary>
        private Dictionary<nint, string> m_dicFeatureName = new Dictionary<nint, string>();
        /// <summary>
        /// Grows by one wrapper with each successful registration.
        /// </summary>
        private List<GXFeatureCallBackByString> m_listFeatureCallBackByString = new List<GXFeatureCallBackByString>();
    }
}
