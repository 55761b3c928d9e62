/*
 * Triggers one named command feature on a device handle; each Execute call issues
 * GXSetCommandValueEx and throws a CGalaxyException through ErrorHelper if the status is not
 * success.
 */
using System;

namespace GxIAPINET
{
    internal class CCommandFeature : ICommandFeature
    {
        private IntPtr m_pHandle = IntPtr.Zero;
        private string m_strFeatureName = "";

        public CCommandFeature(IntPtr pHandle, string strFeatureName)
        {
            m_pHandle = pHandle;
            m_strFeatureName = strFeatureName;
        }

        /// <summary>
        /// The finalizer only clears the fields and makes no native call.
        /// </summary>
        ~CCommandFeature()
        {
            m_pHandle = IntPtr.Zero;
            m_strFeatureName = "";
        }

        public override void Execute()
        {
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXSetCommandValueEx(
                m_pHandle, m_strFeatureName));
        }
    }
}
