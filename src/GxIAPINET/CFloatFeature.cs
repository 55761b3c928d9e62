/*
 * Wraps one named floating-point feature of a device handle. Each getter calls GXGetFloatValue to
 * refill the whole m_stFloatValue structure and returns one field of it. Reading min, max and
 * current value therefore takes three native calls, and their results come from separate reads.
 * SetValue writes through GXSetFloatValue, and errors become CGalaxyException through ErrorHelper.
 */
using System;

namespace GxIAPINET
{
    internal class CFloatFeature : IFloatFeature
    {
        private IntPtr m_pHandle = IntPtr.Zero;
        private string m_strFeatureName = "";
        /// <summary>
        /// Scratch structure shared by all getters and overwritten on each read.
        /// </summary>
        private GX_FLOAT_VALUE m_stFloatValue;

        public CFloatFeature(IntPtr pHandle, string strFeatureName)
        {
            m_pHandle = pHandle;
            m_strFeatureName = strFeatureName;
        }

        ~CFloatFeature()
        {
            m_pHandle = IntPtr.Zero;
            m_strFeatureName = "";
        }

        public override double GetMin()
        {
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetFloatValue(
                m_pHandle, m_strFeatureName, ref m_stFloatValue));

            return m_stFloatValue.dMin;
        }

        public override double GetMax()
        {
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetFloatValue(
                m_pHandle, m_strFeatureName, ref m_stFloatValue));

            return m_stFloatValue.dMax;
        }

        public override bool HasInc()
        {
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetFloatValue(
                m_pHandle, m_strFeatureName, ref m_stFloatValue));

            // Convert.ToBoolean maps any nonzero bIncIsValid to true and zero to false.
            return Convert.ToBoolean(m_stFloatValue.bIncIsValid);
        }

        public override double GetInc()
        {
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetFloatValue(
                m_pHandle, m_strFeatureName, ref m_stFloatValue));

            return m_stFloatValue.dInc;
        }

        public override string GetUnit()
        {
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetFloatValue(
                m_pHandle, m_strFeatureName, ref m_stFloatValue));

            return m_stFloatValue.szUnit;
        }

        public override double GetValue()
        {
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetFloatValue(
                m_pHandle, m_strFeatureName, ref m_stFloatValue));

            return m_stFloatValue.dCurValue;
        }

        /// <summary>
        /// Range and increment are not checked here; an out-of-range value is left to the native
        /// call, whose failure status becomes an exception.
        /// </summary>
        public override void SetValue(double dValue)
        {
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXSetFloatValue(
                m_pHandle, m_strFeatureName, dValue));
        }
    }
}
