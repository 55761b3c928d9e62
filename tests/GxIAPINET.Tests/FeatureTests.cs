/*
 * Exercises the feature node maps of an opened camera: typed access to each feature type, the
 * limits that setting a value must respect, change callbacks, raw port reads and writes, and
 * saving and loading feature files. Each test opens a camera and works through the node map it
 * gets back, checking values read back after every change and status codes on refusal. The tests
 * after the first rely on the camera starting from the same values, such as Width 64, Gain 0,
 * ExposureTime 10000, PixelFormat BayerRG8 and DeviceUserID GigE-Color.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using GxIAPINET;
using Xunit;

namespace GxIAPINET.Tests
{
    /// <summary>
    /// Features of every type, feature callbacks, ports, feature files.
    /// </summary>
    public class FeatureTests : TestBase
    {
        /// <summary>
        /// Builds a unique file name in the temp folder: the GUID in "N" format is 32 hex digits
        /// without hyphens, so tests running in parallel never share a file.
        /// </summary>
        private static string TempPath(string strName)
        {
            return Path.Combine(Path.GetTempPath(), "gx-" + Guid.NewGuid().ToString("N") + "-" + strName);
        }

        [Fact]
        public void EveryFeatureTypeOnTheCamera()
        {
            IGXFeatureControl remote = Open(GigESN).GetRemoteFeatureControl();
            List<string> listNames = new List<string>();
            remote.GetFeatureNameList(listNames);
            Assert.Contains("ColorCorrectionParam", listNames);
            Assert.Equal(GX_FEATURE_TYPE.GX_FEATURE_ENUM, remote.GetFeatureType("PixelFormat"));

            IIntFeature width = remote.GetIntFeature("Width");
            // Width accepts 8 to 640 in steps of 4 and starts at 64; 128 is on a step, so the set
            // succeeds.
            Assert.Equal((8L, 640L, 4L, 64L), (width.GetMin(), width.GetMax(), width.GetInc(), width.GetValue()));
            width.SetValue(128);
            Assert.Equal(128, remote.GetIntFeature("Width").GetValue());

            IFloatFeature exposure = remote.GetFloatFeature("ExposureTime");
            // ExposureTime has no increment, so HasInc is false and any value within 20 to 1000000
            // us is accepted, including fractions such as 5000.5.
            Assert.Equal((20.0, 1000000.0, "us", false), (exposure.GetMin(), exposure.GetMax(), exposure.GetUnit(), exposure.HasInc()));
            exposure.SetValue(5000.5);
            Assert.Equal(5000.5, exposure.GetValue());
            // Gain, by contrast, has an increment of 0.5.
            Assert.Equal((true, 0.5), (remote.GetFloatFeature("Gain").HasInc(), remote.GetFloatFeature("Gain").GetInc()));

            IEnumFeature format = remote.GetEnumFeature("PixelFormat");
            Assert.Equal(new[] { "BayerRG8", "BayerRG12", "RGB8", "BGR8" }, format.GetEnumEntryList());
            format.SetValue("RGB8");
            // An enum can be set by entry name and read as its numeric value, or set by number and
            // read as its name; both routes address the same current entry.
            Assert.Equal((ulong)GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_RGB8, format.GetEnumValue().nCurValue);
            format.SetEnumValue((long)GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG12);
            Assert.Equal("BayerRG12", format.GetValue());

            IBoolFeature chunk = remote.GetBoolFeature("ChunkModeActive");
            chunk.SetValue(true);
            Assert.True(chunk.GetValue());

            IStringFeature userId = remote.GetStringFeature("DeviceUserID");
            Assert.Equal(16, userId.GetStringMaxLength());
            userId.SetValue("Line-3");
            Assert.Equal("Line-3", userId.GetValue());

            IIntFeature latched = remote.GetIntFeature("TimestampLatchValue");
            // The latch value stays 0 until the TimestampLatch command runs, after which it holds
            // a positive timestamp.
            Assert.Equal(0, latched.GetValue());
            remote.GetCommandFeature("TimestampLatch").Execute();
            Assert.True(latched.GetValue() > 0);

            IRegisterFeature userData = remote.GetRegisterFeature("UserData");
            // The register is sized from GetLength; writing 0xA5 and 0x5A at its two ends and
            // reading back into a 16-byte array shows its length is 16 and no byte is lost.
            byte[] arrWritten = new byte[userData.GetLength()];
            arrWritten[0] = 0xA5;
            arrWritten[15] = 0x5A;
            userData.SetBuffer(arrWritten);
            byte[] arrRead = new byte[16];
            userData.GetBuffer(arrRead);
            Assert.Equal(arrWritten, arrRead);

            // ColorCorrectionParam is read-only, but it is expected to hold a non-zero value.
            Assert.NotEqual(0, remote.GetIntFeature("ColorCorrectionParam").GetValue());
        }

        // The other node maps of an opened camera.
        [Fact]
        public void FeaturesOnLocalDeviceInterfaceAndStream()
        {
            IGXDevice device = Open(GigESN);
            Assert.Equal(GigESN, device.GetFeatureControl().GetStringFeature("DeviceSerialNumber").GetValue());
            Assert.Equal("GEV-IF0", device.GetParentInterface().GetFeatureControl().GetStringFeature("InterfaceID").GetValue());
            IGXFeatureControl stream = device.OpenStream(0).GetFeatureControl();
            // The stream node map reports 5 announced buffers and marks that count read-only.
            Assert.Equal(5, stream.GetIntFeature("StreamAnnouncedBufferCount").GetValue());
            Assert.False(stream.IsWritable("StreamAnnouncedBufferCount"));
        }

        [Fact]
        public void FeatureTypeAccessAndRefusedValues()
        {
            IGXFeatureControl remote = Open(GigESN).GetRemoteFeatureControl();
            // Asking for an int view of a float feature is an invalid call, while an unknown name
            // is reported as not implemented.
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_CALL, () => remote.GetIntFeature("ExposureTime"));
            Fails(GX_STATUS_LIST.GX_STATUS_NOT_IMPLEMENTED, () => remote.GetIntFeature("NoSuchFeature"));
            Fails(GX_STATUS_LIST.GX_STATUS_NOT_IMPLEMENTED, () => remote.GetFeatureType("NoSuchFeature"));
            // IsImplemented answers false for an unknown name instead of throwing.
            Assert.False(remote.IsImplemented("NoSuchFeature"));

            Assert.Equal((true, false), (remote.IsReadable("ColorCorrectionParam"), remote.IsWritable("ColorCorrectionParam")));
            Assert.Equal((false, true), (remote.IsReadable("ActionDeviceKey"), remote.IsWritable("ActionDeviceKey")));
            Assert.Equal((true, true), (remote.IsReadable("Width"), remote.IsWritable("Width")));
            // Writing a read-only feature, or reading the write-only ActionDeviceKey, fails with
            // INVALID_ACCESS; the message names the feature.
            CGalaxyException ex = Fails(GX_STATUS_LIST.GX_STATUS_INVALID_ACCESS, () => remote.GetIntFeature("ColorCorrectionParam").SetValue(1));
            Assert.Contains("ColorCorrectionParam", ex.Message);
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_ACCESS, () => remote.GetIntFeature("ActionDeviceKey").GetValue());

            IIntFeature width = remote.GetIntFeature("Width");
            // 66 is inside 8..640 but (66 - 8) % 4 = 2, so it is off the increment; 644 is a step
            // but above the maximum of 640.
            ex = Fails(GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, () => width.SetValue(66));
            Assert.Contains("increment", ex.Message);
            Fails(GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, () => width.SetValue(644));
            // Width stays 64 after both refusals, so a refused set leaves the old value in place.
            Assert.Equal(64, width.GetValue());
            IFloatFeature gain = remote.GetFloatFeature("Gain");
            // 1.25 is not a multiple of Gain's 0.5 increment, and 10 us is below ExposureTime's
            // minimum of 20.
            Fails(GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, () => gain.SetValue(1.25));
            Fails(GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, () => remote.GetFloatFeature("ExposureTime").SetValue(10));
            Assert.Equal((0.0, 10000.0), (gain.GetValue(), remote.GetFloatFeature("ExposureTime").GetValue()));
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => remote.GetEnumFeature("PixelFormat").SetValue("Mono8"));
            Assert.Equal("BayerRG8", remote.GetEnumFeature("PixelFormat").GetValue());
            // "seventeen-chars-x" is 17 characters, one more than the 16 that DeviceUserID allows.
            Fails(GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, () => remote.GetStringFeature("DeviceUserID").SetValue("seventeen-chars-x"));
            Assert.Equal("GigE-Color", remote.GetStringFeature("DeviceUserID").GetValue());
            // The 16-byte register refuses a 15-byte buffer; its length must match exactly.
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => remote.GetRegisterFeature("UserData").SetBuffer(new byte[15]));
        }

        [Fact]
        public void FeatureCallbackUntilUnregistered()
        {
            IGXFeatureControl remote = Open(GigESN).GetRemoteFeatureControl();
            List<string> listCalls = new List<string>();
            GX_FEATURE_CALLBACK_HANDLE hWidth = remote.RegisterFeatureCallback("Width", "w-param", (objUser, strName) => listCalls.Add("W " + objUser + ":" + strName));
            remote.RegisterFeatureCallback("Gain", "g-param", (objUser, strName) => listCalls.Add("G " + objUser + ":" + strName));
            // Height has no callback, so this change adds nothing; each call on Width or Gain
            // passes back its user parameter and the feature name.
            remote.GetIntFeature("Height").SetValue(100);
            remote.GetIntFeature("Width").SetValue(128);
            remote.GetFloatFeature("Gain").SetValue(2);
            Assert.Equal(new[] { "W w-param:Width", "G g-param:Gain" }, listCalls);

            // After the Width handle is unregistered, only the Gain callback keeps firing.
            remote.UnregisterFeatureCallback(hWidth);
            remote.GetIntFeature("Width").SetValue(256);
            remote.GetFloatFeature("Gain").SetValue(3);
            Assert.Equal(new[] { "W w-param:Width", "G g-param:Gain", "G g-param:Gain" }, listCalls);
        }

        [Fact]
        public void FeatureCallbackRefusalsAndLifetime()
        {
            IGXDevice device = Open(GigESN);
            IGXFeatureControl remote = device.GetRemoteFeatureControl();
            List<string> listCalls = new List<string>();
            FeatureDelegate delNotify = (objUser, strName) => listCalls.Add(strName);
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => remote.UnregisterFeatureCallback(null));
            Fails(GX_STATUS_LIST.GX_STATUS_NOT_IMPLEMENTED, () => remote.RegisterFeatureCallback("NoSuchFeature", null, delNotify));
            GX_FEATURE_CALLBACK_HANDLE hCallback = remote.RegisterFeatureCallback("Width", null, delNotify);
            remote.UnregisterFeatureCallback(hCallback);
            // A handle that has already been unregistered is refused as invalid, so a second
            // unregister fails.
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_HANDLE, () => remote.UnregisterFeatureCallback(hCallback));

            // Closing the camera drops its callbacks; a library restart drops the interface's.
            remote.RegisterFeatureCallback("Width", null, delNotify);
            // The callback registered just before Close must not fire once the camera is reopened
            // and Width changes.
            device.Close();
            Open(GigESN).GetRemoteFeatureControl().GetIntFeature("Width").SetValue(128);
            Factory.GetInterface(1).GetFeatureControl().RegisterFeatureCallback("DeviceUpdateTimeout", null, delNotify);
            // The interface callback is dropped by Uninit; after Init the device list is refreshed
            // before interface 1 is fetched again and its timeout changed.
            Factory.Uninit();
            Factory.Init();
            Factory.UpdateDeviceList(200, new List<IGXDeviceInfo>());
            Factory.GetInterface(1).GetFeatureControl().GetIntFeature("DeviceUpdateTimeout").SetValue(2000);
            // Neither dropped callback fired, so nothing was recorded.
            Assert.Empty(listCalls);
        }

        [Fact]
        public void PortReadWriteSingleAndStacked()
        {
            IGXFeatureControl remote = Open(GigESN).GetRemoteFeatureControl();
            byte[] arrRead = new byte[4] { 9, 9, 9, 9 };
            // The port starts zeroed: the read overwrites the 9s with zeros.
            remote.ReadPort(0x10000, arrRead, 4);
            Assert.Equal(new byte[4], arrRead);
            remote.WritePort(0x10000, new byte[] { 1, 2, 3, 4 }, 4);
            // A 3-byte read at 0x10001 returns bytes 2, 3 and 4 of the earlier write; the fourth
            // array byte keeps the 0 from the previous read.
            remote.ReadPort(0x10001, arrRead, 3);
            Assert.Equal(new byte[] { 2, 3, 4, 0 }, arrRead);

            IntPtr pBuffers = Marshal.AllocHGlobal(8);
            try
            {
                Marshal.Copy(new byte[] { 10, 11, 12, 13, 0, 0, 0, 0 }, 0, pBuffers, 8);
                // Two 2-byte entries share one 8-byte native buffer: 10,11 go to 0x10100 and 12,13
                // go to 0x10FFE, the last two bytes that the tests show the port accepts.
                GX_REGISTER_STACK_ENTRY[] arrEntries = {
                    new GX_REGISTER_STACK_ENTRY { Address = 0x10100, pBuffer = pBuffers, Size = 2 },
                    new GX_REGISTER_STACK_ENTRY { Address = 0x10FFE, pBuffer = pBuffers + 2, Size = 2 },
                };
                uint nCount = 2;
                remote.WritePortStacked(arrEntries, ref nCount);
                // The same entries are then read back into the buffer's upper half, so reading
                // offsets 4 to 7 must match the bytes written from offsets 0 to 3.
                arrEntries[0].pBuffer = pBuffers + 4;
                arrEntries[1].pBuffer = pBuffers + 6;
                remote.ReadPortStacked(arrEntries, ref nCount);
                // nCount comes back as 2, so both entries were handled.
                Assert.Equal(2u, nCount);
                byte[] arrAll = new byte[8];
                Marshal.Copy(pBuffers, arrAll, 0, 8);
                Assert.Equal(new byte[] { 10, 11, 12, 13, 10, 11, 12, 13 }, arrAll);
            }
            finally
            {
                Marshal.FreeHGlobal(pBuffers);
            }
        }

        [Fact]
        public void PortRefusals()
        {
            IGXDevice device = Open(GigESN);
            IGXFeatureControl remote = device.GetRemoteFeatureControl();
            byte[] arrBuffer = new byte[4];
            // A length of 0 is refused for both read and write.
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => remote.ReadPort(0x10000, arrBuffer, 0));
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => remote.WritePort(0x10000, arrBuffer, 0));
            // Four bytes from 0x10FFE would run past 0x10FFF, so the write is refused and the
            // message quotes the start address; 0xFFFF lies just below the port's first address.
            CGalaxyException ex = Fails(GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, () => remote.WritePort(0x10FFE, arrBuffer, 4));
            Assert.Contains("0x10FFE", ex.Message);
            Fails(GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, () => remote.ReadPort(0xFFFF, arrBuffer, 1));
            // The local device node map has no port, so a port read there is reported as not
            // implemented.
            Fails(GX_STATUS_LIST.GX_STATUS_NOT_IMPLEMENTED, () => device.GetFeatureControl().ReadPort(0x10000, arrBuffer, 4));

            uint nCount = 0;
            GX_REGISTER_STACK_ENTRY[] arrEntries = new GX_REGISTER_STACK_ENTRY[2];
            // A count of 0 and a null entry array are both refused as invalid parameters.
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => remote.ReadPortStacked(arrEntries, ref nCount));
            nCount = 2;
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => remote.WritePortStacked(null, ref nCount));

            // A stacked write with one entry outside writes none of them.
            IntPtr pBuffer = Marshal.AllocHGlobal(4);
            try
            {
                Marshal.Copy(new byte[] { 7, 7, 7, 7 }, 0, pBuffer, 4);
                arrEntries[0] = new GX_REGISTER_STACK_ENTRY { Address = 0x10000, pBuffer = pBuffer, Size = 4 };
                arrEntries[1] = new GX_REGISTER_STACK_ENTRY { Address = 0x11000, pBuffer = pBuffer, Size = 1 };
                // Entry 0 is valid but entry 1 starts at 0x11000, just past the port; the message
                // names it by its zero-based index.
                ex = Fails(GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, () => remote.WritePortStacked(arrEntries, ref nCount));
                Assert.Contains("Entry 1", ex.Message);
            }
            finally
            {
                Marshal.FreeHGlobal(pBuffer);
            }
            // The port still reads as zeros, so entry 0's 7s were never written: the stacked write
            // checks every entry before writing any.
            remote.ReadPort(0x10000, arrBuffer, 4);
            Assert.Equal(new byte[4], arrBuffer);
        }

        [Fact]
        public void SaveLoadExportImport()
        {
            IGXDevice device = Open(GigESN);
            IGXFeatureControl remote = device.GetRemoteFeatureControl();
            string strFeatures = TempPath("features.txt");
            // The config file name holds characters outside ASCII, including one outside the Basic
            // Multilingual Plane, to exercise the wide-character ExportConfigFileW and
            // ImportConfigFileW.
            string strConfig = TempPath("config-\u00e9\u20ac\U0001F600.txt");
            try
            {
                remote.GetIntFeature("Width").SetValue(320);
                remote.FeatureSave(strFeatures);
                remote.GetIntFeature("Width").SetValue(128);
                // Loading the saved file puts Width back from 128 to the saved 320.
                remote.FeatureLoad(strFeatures);
                Assert.Equal(320, remote.GetIntFeature("Width").GetValue());

                // A backslash and a newline in the value check that the config file keeps them
                // intact; the result is read back through the device info.
                remote.GetStringFeature("DeviceUserID").SetValue("Saved\\ID\n");
                device.ExportConfigFileW(strConfig);
                Assert.True(File.Exists(strConfig));
                remote.GetStringFeature("DeviceUserID").SetValue("Other");
                device.ImportConfigFileW(strConfig);
                Assert.Equal("Saved\\ID\n", device.GetDeviceInfo().GetUserID());
            }
            finally
            {
                File.Delete(strFeatures);
                File.Delete(strConfig);
            }
        }

        [Fact]
        public void FeatureFileRefusals()
        {
            IGXDevice device = Open(GigESN);
            IGXFeatureControl remote = device.GetRemoteFeatureControl();
            // An empty path is refused as a parameter, while a path to a missing file fails with
            // the general GX_STATUS_ERROR.
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => remote.FeatureSave(""));
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => remote.FeatureLoad(""));
            string strPath = TempPath("refused.txt");
            try
            {
                Fails(GX_STATUS_LIST.GX_STATUS_ERROR, () => remote.FeatureLoad(strPath));
                Fails(GX_STATUS_LIST.GX_STATUS_ERROR, () => device.ImportConfigFile(strPath));

                File.WriteAllText(strPath, "Width=128\n");
                // A file without the header line is refused.
                Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => remote.FeatureLoad(strPath));
                File.WriteAllText(strPath, "GX-FEATURES 1\n[RemoteDevice]\nDeviceUserID=Changed\nWidth\n");
                // A line with no '=' is refused.
                Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => remote.FeatureLoad(strPath));
                File.WriteAllText(strPath, "GX-FEATURES 1\n[RemoteDevice]\nDeviceUserID=Changed\nWidth=130\n");
                // 130 is off Width's increment ((130 - 8) % 4 = 2).
                Fails(GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, () => device.ImportConfigFile(strPath));
                // DeviceUserID is still GigE-Color, so the valid line before the bad Width was not
                // applied either: a file is checked as a whole before anything changes.
                Assert.Equal("GigE-Color", remote.GetStringFeature("DeviceUserID").GetValue());

                // A node map's file belongs to that node map only.
                device.GetFeatureControl().FeatureSave(strPath);
                // A file saved from the local device node map is refused by the remote node map.
                Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => remote.FeatureLoadW(strPath));
            }
            finally
            {
                File.Delete(strPath);
            }
        }
    }
}
