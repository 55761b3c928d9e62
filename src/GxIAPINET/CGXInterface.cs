/*
 * Represents one interface, pairing its info object and native handle with a feature control built
 * from that same handle at construction. Device infos pushed through AddUpdateDeviceInfo
 * accumulate in a list. The public getters first call ErrorHelper.CheckInit, and GetAllDeviceInfo
 * copies the list into a caller-supplied list.
 */
using System;
using System.Collections.Generic;

namespace GxIAPINET
{
    internal class CGXInterface : IGXInterface
    {
        private IGXInterfaceInfo m_objInterfaceInfo = null;
        private CGXFeatureControl m_featureControl;

        private IntPtr m_pHandle = IntPtr.Zero;

        private List<IGXDeviceInfo> m_listUpdateDeviceInfo = new List<IGXDeviceInfo>();

        public CGXInterface(CGXInterfaceInfo objInterfaceInfo, IntPtr pHandle)
        {
            m_pHandle = pHandle;
            m_objInterfaceInfo = objInterfaceInfo;
            m_featureControl = new CGXFeatureControl(pHandle);
        }

        ~CGXInterface()
        {

        }

        public IntPtr GetHandle()
        {
            return m_pHandle;
        }

        public override IGXInterfaceInfo GetInterfaceInfo()
        { 
            ErrorHelper.CheckInit();
            return m_objInterfaceInfo;
        }

        public override void GetAllDeviceInfo(List<IGXDeviceInfo> listDeviceInfo)
        {
            ErrorHelper.CheckInit();
            // A non-empty list throws instead of being merged, so reusing one list for a second
            // call fails unless it is cleared first.
            if (listDeviceInfo.Count != 0)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "listDeviceInfo must be empty");
            }

            listDeviceInfo.AddRange(m_listUpdateDeviceInfo);
        }

        public override IGXFeatureControl GetFeatureControl()
        {
            ErrorHelper.CheckInit();
            return m_featureControl;
        }

        public void AddUpdateDeviceInfo(IGXDeviceInfo objDeviceInfo)
        {
            // Entries are appended without any duplicate check, so the same device info added
            // twice appears twice.
            m_listUpdateDeviceInfo.Add(objDeviceInfo);
        }
    }
}
