using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using GxIAPINET;
using Xunit;

// The factory is one per process: tests that touch it run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GxIAPINET.Tests
{
    /// <summary>
    /// Starts the library before each test and stops it after; every start meets the stand-in's
    /// cameras (stubs/gxiapi/gx_world.c) in their power-up state.
    /// </summary>
    public abstract class TestBase : IDisposable
    {
        public const string GigESN = "SG0001";
        public const string UsbSN = "SU0001";
        public const string GigEMAC = "00-AB-12-34-00-01";

        protected readonly IGXFactory Factory = IGXFactory.GetInstance();

        protected TestBase()
        {
            Factory.Init();
        }

        public virtual void Dispose()
        {
            Factory.Uninit();
        }

        /// <summary>
        /// Lists the cameras and opens one by its serial number.
        /// </summary>
        protected IGXDevice Open(string strSN, GX_ACCESS_MODE emAccessMode = GX_ACCESS_MODE.GX_ACCESS_EXCLUSIVE)
        {
            Factory.UpdateDeviceList(200, new List<IGXDeviceInfo>());
            return Factory.OpenDeviceBySN(strSN, emAccessMode);
        }

        /// <summary>
        /// Sets the pixel format (stopping an earlier grab), starts grabbing and returns one frame
        /// by GetImage and one by DQBuf.
        /// </summary>
        protected IBaseData[] Grab(IGXDevice objDevice, string strFormat)
        {
            if (m_objStream != null)
            {
                m_objStream.StopGrab();
            }
            objDevice.GetRemoteFeatureControl().GetEnumFeature("PixelFormat").SetValue(strFormat);
            m_objStream = objDevice.OpenStream(0);
            m_objStream.StartGrab();
            return new IBaseData[] { m_objStream.GetImage(1000), m_objStream.DQBuf(1000) };
        }

        private IGXStream m_objStream;

        protected static byte[] Read(IntPtr p, int nSize)
        {
            byte[] data = new byte[nSize];
            Marshal.Copy(p, data, 0, nSize);
            return data;
        }

        protected static CGalaxyException Fails(GX_STATUS_LIST emStatus, Action action)
        {
            CGalaxyException ex = Assert.Throws<CGalaxyException>(action);
            Assert.Equal((int)emStatus, ex.GetErrorCode());
            return ex;
        }
    }
}
