/*
 * Wraps one string feature of a device, addressed by handle and feature name, through GxIAPI, with
 * each status checked by ErrorHelper.CheckGxErrorCode. Both getters refetch the whole
 * GX_STRING_VALUE struct, so the current value and the maximum length come from separate calls.
 */
using System;

namespace GxIAPINET
{
    internal class CStringFeature : IStringFeature
    {
        //构造函数
        public CStringFeature(IntPtr pHandle, String strFeatureName)
        {
            m_pHandle = pHandle;
            m_strFeatureName = strFeatureName;
        }

        //析构函数
        ~CStringFeature()
        {
            // Clears the fields only; no native call is made.
            m_pHandle = IntPtr.Zero;
            m_strFeatureName = "";
        }

        /// <summary>
        /// 获取该字符型节点类型属性当前值
        /// </summary>
        /// <return>返回该节点属性当前值</return>
        public override String GetValue()
        {
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetStringValue(m_pHandle, m_strFeatureName, ref m_stStringValue));
            return m_stStringValue.strCurValue;
        }

        /// <summary>
        /// 设置该字符型节点类型属性当前值
        /// </summary>
        /// <param name="strValue">该节点属性当前值</param>
        public override void SetValue(String strValue)
        {
            // The string is passed as given; no length check against GetStringMaxLength is made
            // here.
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXSetStringValue(m_pHandle, m_strFeatureName, strValue));
        }

        /// <summary>
        /// 获取该字符型节点类型属性的字有效长度
        /// </summary>
        /// <return>返回该字符型节点类型属性的字符有效长度</return>
        public override Int64 GetStringMaxLength()
        {
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetStringValue(m_pHandle, m_strFeatureName, ref m_stStringValue));
            return m_stStringValue.nMaxLength;
        }

        private GX_STRING_VALUE m_stStringValue;
        private String m_strFeatureName = "";
        private IntPtr m_pHandle = IntPtr.Zero;   ///< 用于操作当前节点信息的设备句柄。
    }
}
