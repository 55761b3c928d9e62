/*
 * Reads and writes a raw byte register of a device by feature name through GxIAPI, checking each
 * status with ErrorHelper.CheckGxErrorCode. GetLength reports the register size, which callers can
 * use to size the array they pass in.
 */
using System;

namespace GxIAPINET
{
    internal class CRegisterFeature : IRegisterFeature
    {
        //构造函数
        public CRegisterFeature(String name, IntPtr pHandle)
        {
            m_featureName = name;
            m_handle = pHandle;
        }

        //析构函数
        ~CRegisterFeature()
        {
            m_handle = IntPtr.Zero;
            m_featureName = "";
        }

        public override Int64 GetLength()
        {
            UInt64 nLen = 0;
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetRegisterLength(m_handle, m_featureName, ref nLen));
            return (Int64)nLen;
        }

        public override void GetBuffer(byte[] ptrBuffer)
        {
            // The array length is passed as the capacity, and the length the call returns in nLen
            // is not used. A null array throws NullReferenceException here.
            UInt64 nLen = (UInt64)ptrBuffer.Length;
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetRegisterValue(m_handle, m_featureName, ptrBuffer, ref nLen));
        }

        public override void SetBuffer(byte[] ptrBuffer)
        {
            UInt64 nLen = (UInt64)ptrBuffer.Length;
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXSetRegisterValue(m_handle, m_featureName, ptrBuffer, nLen));
        }

        private String m_featureName;
        private IntPtr m_handle = IntPtr.Zero;   ///< 用于操作当前节点信息的设备句柄。
    }
}
