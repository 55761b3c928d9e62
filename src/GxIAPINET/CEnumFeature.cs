/*
 * Wraps one named enumeration feature of a device handle. Every read calls GXGetEnumValue to
 * refresh the shared m_stEnumValue buffer and then answers from it, so results reflect the device
 * at the time of the call. Writes go either by symbolic name or by numeric value. Failures at any
 * step surface as CGalaxyException through ErrorHelper.
 */
using System;
using System.Collections.Generic;

namespace GxIAPINET
{
    internal class CEnumFeature : IEnumFeature
    {
        private IntPtr m_pHandle = IntPtr.Zero;
        private string m_strFeatureName = "";
        /// <summary>
        /// Scratch buffer that every GXGetEnumValue call overwrites; it is not a cache, and all
        /// calls on one instance share it.
        /// </summary>
        private GX_ENUM_VALUE m_stEnumValue = new GX_ENUM_VALUE();

        public CEnumFeature(IntPtr pHandle, string strFeatureName)
        {
            m_pHandle = pHandle;
            m_strFeatureName = strFeatureName;
        }

        ~CEnumFeature()
        {
            m_pHandle = IntPtr.Zero;
            m_strFeatureName = "";
        }

        public override List<string> GetEnumEntryList()
        {
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetEnumValue(
                m_pHandle, m_strFeatureName, ref m_stEnumValue));

            List<string> lstEntryList = new List<string>();

            // Only the first nSupportedNum entries of the array are read; a count of zero yields
            // an empty list.
            for (int i = 0; i < m_stEnumValue.nSupportedNum; ++i)
            {
                lstEntryList.Add(m_stEnumValue.nArrySupportedValue[i].strCurSymbolic);
            }

            return lstEntryList;
        }

        public override string GetValue()
        {
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetEnumValue(
                m_pHandle, m_strFeatureName, ref m_stEnumValue));

            return m_stEnumValue.stCurValue.strCurSymbolic;
        }

        public override void SetValue(string strValue)
        {
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXSetEnumValueByString(
                m_pHandle, m_strFeatureName, strValue));
        }

        /// <summary>
        /// Selects the entry by its numeric value rather than by its symbolic name as SetValue
        /// does.
        /// </summary>
        public override void SetEnumValue(long i64Value)
        {
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXSetEnumValue(
                m_pHandle, m_strFeatureName, i64Value));
        }

        public override GX_ENUM_ITEM_VALUE GetEnumValue()
        {
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetEnumValue(
                m_pHandle, m_strFeatureName, ref m_stEnumValue));

            GX_ENUM_ITEM_VALUE item = new GX_ENUM_ITEM_VALUE();
            item.nCurValue = m_stEnumValue.stCurValue.nCurValue;
            item.strCurSymbolic = m_stEnumValue.stCurValue.strCurSymbolic.ToString();
            return item;
        }

        public override List<GX_ENUM_ITEM_VALUE> GetEnumItemList()
        {
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetEnumValue(
                m_pHandle, m_strFeatureName, ref m_stEnumValue));

            List<GX_ENUM_ITEM_VALUE> lstEntryList = new List<GX_ENUM_ITEM_VALUE>();

            // Each item pairs a numeric value with its symbolic name, the forms that SetEnumValue
            // and SetValue respectively accept.
            for (int i = 0; i < m_stEnumValue.nSupportedNum; ++i)
            {
                GX_ENUM_ITEM_VALUE item = new GX_ENUM_ITEM_VALUE();
                item.nCurValue = m_stEnumValue.nArrySupportedValue[i].nCurValue;
                item.strCurSymbolic = m_stEnumValue.nArrySupportedValue[i].strCurSymbolic.ToString();
                lstEntryList.Add(item);
            }

            return lstEntryList;
        }
    }
}
