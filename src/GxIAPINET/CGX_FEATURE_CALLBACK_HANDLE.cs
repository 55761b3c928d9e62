/*
 * Holds a native feature-callback handle so that GetHandle can later return the pointer unchanged
 * to the driver.
 */
namespace GxIAPINET
{
    using System;

    internal class CGX_FEATURE_CALLBACK_HANDLE : GX_FEATURE_CALLBACK_HANDLE
    {
        public CGX_FEATURE_CALLBACK_HANDLE(IntPtr handle)
        {
            m_featureCbHandle = handle;
        }
        public IntPtr GetHandle()
        {
            return m_featureCbHandle;
        }
        private IntPtr m_featureCbHandle = IntPtr.Zero;
    }
}
