/*
 * Drives the GigE network calls on the GigE camera: IP configuration, forced addresses, device
 * reset and reconnect, and action commands. __FindGigE looks the camera up by serial after a
 * refresh of the device list, and __Act issues an action command and collects the addresses that
 * answered. The tests check which addresses stick across reconnect and reset, which calls are
 * refused while the camera is open, and which keys, group masks and addresses an action command
 * must match to get an answer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using GxIAPINET;
using Xunit;

namespace GxIAPINET.Tests
{
    /// <summary>
    /// The GigE network calls, on the stand-in's GigE camera (stubs/gxiapi/gx_gige.c).
    /// </summary>
    public class GigETests : TestBase
    {
        private const string Mask = "255.255.255.0";

        /// <summary>
        /// Refreshes either the plain or the full device list with a 200 ms timeout and returns the
        /// GigE camera's info, or null when that list lacks it.
        /// </summary>
        private IGXDeviceInfo __FindGigE(bool bAll = false)
        {
            List<IGXDeviceInfo> listInfo = new List<IGXDeviceInfo>();
            if (bAll)
            {
                Factory.UpdateAllDeviceList(200, listInfo);
            }
            else
            {
                Factory.UpdateDeviceList(200, listInfo);
            }
            return listInfo.Find(x => x.GetSN() == GigESN);
        }

        /// <summary>
        /// Issues a plain or scheduled action command with room for two answers; returns the
        /// addresses that answered.
        /// </summary>
        private List<string> __Act(uint nDeviceKey, uint nGroupKey, uint nGroupMask, string strBroadcast,
                                   string strSpecial = null, bool bScheduled = false)
        {
            // Room for two results, one result struct per answering camera; the block is freed in
            // the finally even when an assert fails.
            int nSize = Marshal.SizeOf(typeof(GX_GIGE_ACTION_COMMAND_RESULT));
            IntPtr pResults = Marshal.AllocHGlobal(nSize * 2);
            try
            {
                // nNum goes in as the result capacity (2) and comes back as the number of cameras
                // that answered.
                uint nNum = 2;
                if (bScheduled)
                {
                    Factory.GigEIssueScheduledActionCommand(nDeviceKey, nGroupKey, nGroupMask, 5000000000, strBroadcast, strSpecial, 100, ref nNum, pResults);
                }
                else
                {
                    Factory.GigEIssueActionCommand(nDeviceKey, nGroupKey, nGroupMask, strBroadcast, strSpecial, 100, ref nNum, pResults);
                }
                List<string> listAddress = new List<string>();
                for (int i = 0; i < nNum; i++)
                {
                    GX_GIGE_ACTION_COMMAND_RESULT stResult = Marshal.PtrToStructure<GX_GIGE_ACTION_COMMAND_RESULT>(pResults + nSize * i);
                    Assert.Equal(0, stResult.Status);
                    // Each answer must report status 0; its address arrives as ASCII bytes padded
                    // with NULs, which are trimmed off.
                    listAddress.Add(System.Text.Encoding.ASCII.GetString(stResult.DeviceAddress).TrimEnd('\0'));
                }
                return listAddress;
            }
            finally
            {
                Marshal.FreeHGlobal(pResults);
            }
        }

        [Fact]
        public void ConfigureForceAndReconnectTheAddress()
        {
            // A static configuration sets the IP, mask, gateway and user ID at once, and a
            // refreshed list shows all four.
            Factory.GigEIpConfiguration(GigEMAC, GX_IP_CONFIGURE_MODE.GX_IP_CONFIGURE_STATIC, "127.0.0.20", "255.255.0.0", "127.0.0.1", "Line-1");
            IGXDeviceInfo info = __FindGigE();
            Assert.Equal("127.0.0.20", info.GetIP());
            Assert.Equal("255.255.0.0", info.GetSubnetMask());
            Assert.Equal("127.0.0.1", info.GetGateway());
            Assert.Equal("Line-1", info.GetUserID());

            Factory.GigEForceIp(GigEMAC.ToLower(), "127.0.1.30", Mask, "127.0.1.254");
            // After the forced address the camera drops out of the plain list but still appears in
            // the full list; the MAC was given in lower case and still matched.
            Assert.Null(__FindGigE());
            Assert.Equal("127.0.1.30", __FindGigE(true).GetIP());
            // Reconnect drops the forced address and brings back the static 127.0.0.20.
            Factory.GigEResetDevice(GigEMAC, GX_RESET_DEVICE_MODE.GX_RESET_DEVICE_RECONNECT);
            Assert.Equal("127.0.0.20", __FindGigE().GetIP());

            Factory.GigEIpConfiguration(GigEMAC, GX_IP_CONFIGURE_MODE.GX_IP_CONFIGURE_DEFAULT, null, null, null, null);
            info = __FindGigE();
            Assert.Equal("127.0.0.10", info.GetIP());
            Assert.Equal(Mask, info.GetSubnetMask());
            Assert.Equal("Line-1", info.GetUserID());
        }

        [Fact]
        public void ResetBringsBackThePowerUpStateReconnectKeepsFeatures()
        {
            Factory.GigEIpConfiguration(GigEMAC, GX_IP_CONFIGURE_MODE.GX_IP_CONFIGURE_STATIC, "127.0.0.20", Mask, "127.0.0.254", "Line-1");
            IGXDevice objDevice = Open(GigESN);
            objDevice.GetRemoteFeatureControl().GetIntFeature("Width").SetValue(128);
            objDevice.GetRemoteFeatureControl().GetStringFeature("DeviceUserID").SetValue("Temp");
            // While the camera is open, reset and forced IP are refused as invalid calls, so the
            // camera is closed first.
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_CALL, () => Factory.GigEResetDevice(GigEMAC, GX_RESET_DEVICE_MODE.GX_RESET_DEVICE_RESET));
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_CALL, () => Factory.GigEForceIp(GigEMAC, "127.0.0.40", Mask, "127.0.0.254"));
            objDevice.Close();

            // Force and reconnect: features set before keep their values (Width 128), and the IP
            // goes back to the static address.
            Factory.GigEForceIp(GigEMAC, "127.0.0.40", Mask, "127.0.0.254");
            Factory.GigEResetDevice(GigEMAC, GX_RESET_DEVICE_MODE.GX_RESET_DEVICE_RECONNECT);
            objDevice = Open(GigESN);
            Assert.Equal(128, objDevice.GetRemoteFeatureControl().GetIntFeature("Width").GetValue());
            Assert.Equal("127.0.0.20", objDevice.GetDeviceInfo().GetIP());
            objDevice.Close();

            // Force and reset: features return to their power-up values, Width 64 and user ID
            // Line-1 (not Temp), while the static IP remains.
            Factory.GigEForceIp(GigEMAC, "127.0.0.40", Mask, "127.0.0.254");
            Factory.GigEResetDevice(GigEMAC, GX_RESET_DEVICE_MODE.GX_RESET_DEVICE_RESET);
            objDevice = Open(GigESN);
            Assert.Equal(64, objDevice.GetRemoteFeatureControl().GetIntFeature("Width").GetValue());
            Assert.Equal("Line-1", objDevice.GetDeviceInfo().GetUserID());
            Assert.Equal("127.0.0.20", objDevice.GetDeviceInfo().GetIP());
        }

        [Fact]
        public void ActionCommandsReachMatchingCameras()
        {
            IGXFeatureControl objFeatures = Open(GigESN).GetRemoteFeatureControl();
            // Before the keys are set, an all-zero device and group key with a full mask gets no
            // answer.
            Assert.Empty(__Act(0, 0, 0xFFFFFFFF, "127.0.0.255"));
            objFeatures.GetIntFeature("ActionDeviceKey").SetValue(0x1234);
            objFeatures.GetIntFeature("ActionGroupKey").SetValue(7);
            objFeatures.GetIntFeature("ActionGroupMask").SetValue(0x6);

            // The camera answers when both keys match and the command mask shares a bit with its
            // group mask 0x6: 0x2 and 0x4 do, scheduled or sent to the camera's own address.
            Assert.Equal(new[] { "127.0.0.10" }, __Act(0x1234, 7, 0x2, "127.0.0.255"));
            Assert.Equal(new[] { "127.0.0.10" }, __Act(0x1234, 7, 0x4, "127.0.0.255", null, true));
            Assert.Equal(new[] { "127.0.0.10" }, __Act(0x1234, 7, 0x4, null, "127.0.0.10"));
            Assert.Empty(__Act(0x1235, 7, 0x2, "127.0.0.255"));
            Assert.Empty(__Act(0x1234, 8, 0x2, "127.0.0.255"));
            // Each of these differs in one respect: device key, group key, mask (0x1 & 0x6 = 0),
            // broadcast subnet, or a unicast address that is not the camera's.
            Assert.Empty(__Act(0x1234, 7, 0x1, "127.0.0.255"));
            Assert.Empty(__Act(0x1234, 7, 0x2, "127.0.1.255"));
            Assert.Empty(__Act(0x1234, 7, 0x2, "127.0.0.255", "127.0.0.11"));

            uint nNum = 0;
            // With a capacity of 0 no result buffer is needed, and nNum stays 0.
            Factory.GigEIssueActionCommand(0x1234, 7, 0x2, "127.0.0.255", null, 100, ref nNum, IntPtr.Zero);
            Assert.Equal(0u, nNum);
            // A non-zero capacity with no result buffer is refused.
            nNum = 1;
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER,
                  () => Factory.GigEIssueActionCommand(0x1234, 7, 0x2, "127.0.0.255", null, 100, ref nNum, IntPtr.Zero));
        }

        [Fact]
        public void UnknownCamerasAndAddressesOutsideLoopbackAreRefused()
        {
            CGalaxyException ex = Fails(GX_STATUS_LIST.GX_STATUS_NOT_FOUND_DEVICE,
                                        () => Factory.GigEResetDevice("00-AB-12-34-00-99", GX_RESET_DEVICE_MODE.GX_RESET_DEVICE_RESET));
            Assert.Contains("00-AB-12-34-00-99", ex.Message);
            // Addresses outside 127.x are refused, and so is the non-contiguous mask 255.0.255.0.
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => Factory.GigEForceIp(GigEMAC, "192.168.1.10", Mask, "192.168.1.1"));
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER,
                  () => Factory.GigEIpConfiguration(GigEMAC, GX_IP_CONFIGURE_MODE.GX_IP_CONFIGURE_STATIC, "127.0.0.20", "255.0.255.0", "127.0.0.1", null));
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => __Act(1, 1, 1, "10.0.0.255"));
        }
    }
}
