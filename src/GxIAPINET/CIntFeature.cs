/*
 * Wraps one integer feature of a device, addressed by a native handle and a feature name, and
 * forwards reads and writes to GxIAPI. Every getter makes a fresh GXGetIntValue call that
 * refreshes the whole cached struct and returns one field of it. Minimum, maximum, increment and
 * value read in separate calls can therefore come from different moments. Status codes go through
 * ErrorHelper.CheckGxErrorCode.
 */
using System;

//整形IntReg节点操作类
namespace GxIAPINET
{
    internal class CIntFeature : IIntFeature
    {
        //构造函数
        public CIntFeature(IntPtr pHandle, String strFeatureName)
        {
            m_pHandle = pHandle;
            m_strFeatureName = strFeatureName;
        }

        //析构函数
        ~CIntFeature()
        {
            // Only clears the fields; no native call is made.
            m_pHandle = IntPtr.Zero;
            m_strFeatureName = "";
        }

        /// <summary>
        /// 获取相机该节点类型型最小值
        /// </summary>
        /// <return>返回Int64，该节点的最小值</return>
        public override Int64 GetMin()
        {
            //调用原Api获取当前节点信息
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetIntValue(m_pHandle, m_strFeatureName, ref m_stIntValue));
            return m_stIntValue.nMin;
        }

        /// <summary>
        /// 获取相机该节点类型型最大值
        /// </summary>
        /// <return>返回Int64，该节点的最大值</return>
        public override Int64 GetMax()
        {
            //调用原Api获取当前节点信息
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetIntValue(m_pHandle, m_strFeatureName, ref m_stIntValue));
            return m_stIntValue.nMax;
        }

        /// <summary>
        /// 获取相机该节点类型型跨度值
        /// </summary>
        /// <return>返回Int64，该节点的跨度值</return>
        public override Int64 GetInc()
        {
            //调用原Api获取当前节点信息
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetIntValue(m_pHandle, m_strFeatureName, ref m_stIntValue));
            return m_stIntValue.nInc;
        }

        /// <summary>
        /// 获取该整形节点类型属性当前值
        /// </summary>
        /// <return>返回该节点属性当前值</return>
        public override Int64 GetValue()
        {
            //调用原Api获取当前节点信息
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetIntValue(m_pHandle, m_strFeatureName, ref m_stIntValue));
            return m_stIntValue.nCurValue;
        }

        /// <summary>
        /// 设置该整形节点类型属性当前值
        /// </summary>
        /// <param name="nValue">该节点属性当前值</param>
        public override void SetValue(Int64 nValue)
        {
            // The value is passed straight through; range and increment are not checked on this
            // side.
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXSetIntValue(m_pHandle, m_strFeatureName, nValue));
        }

        /// <summary>
        /// Scratch struct overwritten by each getter call.
        /// </summary>
        private GX_INT_VALUE m_stIntValue;
        private String m_strFeatureName = "";
        private IntPtr m_pHandle = IntPtr.Zero;   ///< 用于操作当前节点信息的设备句柄。
    }
}
