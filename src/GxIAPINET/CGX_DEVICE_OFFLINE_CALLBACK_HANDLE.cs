/*
 * Holds a native device-offline callback handle so that GetHandle can later return the pointer
 * unchanged to the driver.
 */
namespace GxIAPINET
{
    using System;
    
    internal class CGX_DEVICE_OFFLINE_CALLBACK_HANDLE : GX_DEVICE_OFFLINE_CALLBACK_HANDLE
    {
        public CGX_DEVICE_OFFLINE_CALLBACK_HANDLE(IntPtr pHandle)
        {
            m_pCbHandle = pHandle;
        }

        public IntPtr GetHandle()
        {
            return m_pCbHandle;
        }

        private IntPtr m_pCbHandle = IntPtr.Zero;
    }
}
