/*
 * Wraps one named boolean feature of a device handle: GetValue reads it through GXGetBoolValue and
 * SetValue writes it through GXSetBoolValue, with any non-success status turned into a
 * CGalaxyException by ErrorHelper.
 */
using System;

namespace GxIAPINET
{
    internal class CBoolFeature : IBoolFeature
    {
        private IntPtr m_pHandle = IntPtr.Zero;
        private string m_strFeatureName = "";

        public CBoolFeature(IntPtr pHandle, string strFeatureName)
        {
            m_pHandle = pHandle;
            m_strFeatureName = strFeatureName;
        }

        ~CBoolFeature()
        {
            m_pHandle = IntPtr.Zero;
            m_strFeatureName = "";
        }

        public override bool GetValue()
        {
            // The false default is returned only after the status check passes, so a failed read
            // throws instead of returning it.
            bool bValue = false;

            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetBoolValue(
                m_pHandle, m_strFeatureName, ref bValue));

            return bValue;
        }

        public override void SetValue(bool bValue)
        {
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXSetBoolValue(
                m_pHandle, m_strFeatureName, bValue));
        }
    }
}
