using System;
using System.Collections.Generic;

namespace GxIAPINET
{
    /// <summary>
    /// One transport-layer interface and the cameras found on it.
    /// </summary>
    public abstract class IGXInterface
    {
        public IGXInterface()
        {
        }

        public abstract IGXInterfaceInfo GetInterfaceInfo();

        public abstract void GetAllDeviceInfo(List<IGXDeviceInfo> listDeviceInfo);

        public abstract IGXFeatureControl GetFeatureControl();
    }
}
