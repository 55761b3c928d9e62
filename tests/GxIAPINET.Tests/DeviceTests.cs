/*
 * Tests enumeration and opening of cameras and interfaces against the two cameras a run sees, one
 * GEV and one U3V. It checks the info each enumeration call reports, the 1-based interface index,
 * that list arguments must be empty, every way of opening a camera, and exclusion between access
 * modes; an open device stays usable until it is closed or until Factory.Uninit.
 */
using System.Collections.Generic;
using GxIAPINET;
using Xunit;

namespace GxIAPINET.Tests
{
    /// <summary>
    /// Find cameras and interfaces, open and close cameras.
    /// </summary>
    public class DeviceTests : TestBase
    {
        /// <summary>
        /// The GigE camera's address, expected both in its info and as the target of
        /// OpenDeviceByIP.
        /// </summary>
        private const string GigEIP = "127.0.0.10";

        [Fact]
        public void FindCamerasAndReadTheirInfo()
        {
            List<IGXDeviceInfo> listInfo = new List<IGXDeviceInfo>();
            // The list must be passed empty, as ListsMustBeGivenEmpty requires, and comes back
            // with two entries in no order the test relies on, hence Find by serial number.
            Factory.UpdateDeviceList(200, listInfo);
            Assert.Equal(2, listInfo.Count);
            IGXDeviceInfo gige = listInfo.Find(x => x.GetSN() == GigESN);
            Assert.Equal(GX_DEVICE_CLASS_LIST.GX_DEVICE_CLASS_GEV, gige.GetDeviceClass());
            Assert.Equal(GX_ACCESS_STATUS.GX_ACCESS_STATUS_READWRITE, gige.GetAccessStatus());
            Assert.Equal("Stand-in Imaging", gige.GetVendorName());
            Assert.Equal("SIM-GC64C", gige.GetModelName());
            Assert.Equal("SIM-GC64C(SG0001)", gige.GetDisplayName());
            Assert.Equal(GigESN, gige.GetDeviceID());
            Assert.Equal("GigE-Color", gige.GetUserID());
            Assert.Equal(GigEMAC, gige.GetMAC());
            Assert.Equal(GigEIP, gige.GetIP());
            Assert.Equal("255.255.255.0", gige.GetSubnetMask());
            Assert.Equal("127.0.0.254", gige.GetGateway());
            Assert.Equal("127.0.0.1", gige.GetNICIP());
            Assert.Equal("255.255.255.0", gige.GetNICSubnetMask());
            Assert.Equal("127.0.0.254", gige.GetNICGateway());
            Assert.Equal("00-AB-12-34-00-00", gige.GetNICMAC());
            Assert.Equal("Stand-in GigE network interface", gige.GetNICDescription());
            IGXDeviceInfo usb = listInfo.Find(x => x.GetSN() == UsbSN);
            Assert.Equal(GX_DEVICE_CLASS_LIST.GX_DEVICE_CLASS_U3V, usb.GetDeviceClass());
            Assert.Equal("SIM-UM64M", usb.GetModelName());
            Assert.Equal("USB3-Mono", usb.GetUserID());
            // A U3V camera has no IP address, and its info gives an empty string rather than null.
            Assert.Equal("", usb.GetIP());

            // The overload without a list argument returns the same two cameras as an array.
            Assert.Equal(2, Factory.UpdateDeviceList(200).Length);
            listInfo.Clear();
            Factory.UpdateAllDeviceList(200, listInfo);
            Assert.Equal(2, listInfo.Count);
            listInfo.Clear();
            // The transport-layer type cast to ulong acts as a filter: U3V alone yields only the
            // USB camera, and CXP, with no such camera, yields an empty list and no exception.
            Factory.UpdateAllDeviceListEx((ulong)GX_TL_TYPE_LIST.GX_TL_TYPE_U3V, 200, listInfo);
            Assert.Equal(UsbSN, Assert.Single(listInfo).GetSN());
            listInfo.Clear();
            Factory.UpdateAllDeviceListEx((ulong)GX_TL_TYPE_LIST.GX_TL_TYPE_CXP, 200, listInfo);
            Assert.Empty(listInfo);
        }

        [Fact]
        public void FindInterfacesTheirCamerasAndFeatures()
        {
            Factory.UpdateDeviceList(200);
            List<IGXInterfaceInfo> listInterface = new List<IGXInterfaceInfo>();
            // Interfaces are read after an enumeration and come back GEV first, then U3V.
            Factory.GetAllInterfaceInfo(listInterface);
            Assert.Equal(2, listInterface.Count);
            Assert.Equal(GX_TL_TYPE_LIST.GX_TL_TYPE_GEV, listInterface[0].GetType());
            Assert.Equal("GEV-IF0", listInterface[0].GetInterfaceID());
            Assert.Equal("Stand-in GigE NIC", listInterface[0].GetModelName());
            Assert.Equal("Stand-in GigE interface", listInterface[0].GetDisplayName());
            Assert.Equal("IF-GEV-0", listInterface[0].GetSerialNumber());
            Assert.Equal(GX_TL_TYPE_LIST.GX_TL_TYPE_U3V, listInterface[1].GetType());
            Assert.Equal("U3V-IF0", listInterface[1].GetInterfaceID());

            // GetInterface counts from 1, so index 1 is the GEV interface at position 0 of the
            // list.
            IGXInterface objGigE = Factory.GetInterface(1);
            // The interface hands back the very info object the factory listed, not a copy.
            Assert.Same(listInterface[0], objGigE.GetInterfaceInfo());
            List<IGXDeviceInfo> listInfo = new List<IGXDeviceInfo>();
            objGigE.GetAllDeviceInfo(listInfo);
            // An interface lists only the cameras on its own transport layer.
            Assert.Equal(GigESN, Assert.Single(listInfo).GetSN());
            IGXFeatureControl objFeatures = objGigE.GetFeatureControl();
            // These values come from the interface's own feature control, separate from any
            // camera's features.
            Assert.Equal("GEV-IF0", objFeatures.GetStringFeature("InterfaceID").GetValue());
            Assert.Equal(0x7F000001, objFeatures.GetIntFeature("GevInterfaceSubnetIPAddress").GetValue());
            listInfo.Clear();
            Factory.GetInterface(2).GetAllDeviceInfo(listInfo);
            Assert.Equal(UsbSN, Assert.Single(listInfo).GetSN());
        }

        [Fact]
        public void OpenEachWayReadInfoAndClose()
        {
            Factory.UpdateDeviceList(200);
            IGXDevice objDevice = Factory.OpenDeviceBySN(GigESN, GX_ACCESS_MODE.GX_ACCESS_EXCLUSIVE);
            // The opened device links back to the same interface object the factory returns for
            // index 1.
            Assert.Same(Factory.GetInterface(1), objDevice.GetParentInterface());
            Assert.Equal(GigEMAC, objDevice.GetDeviceInfo().GetMAC());
            // A write to DeviceUserID through the remote features shows up at once in
            // GetDeviceInfo, so the info is not frozen at enumeration time.
            objDevice.GetRemoteFeatureControl().GetStringFeature("DeviceUserID").SetValue("Renamed");
            Assert.Equal("Renamed", objDevice.GetDeviceInfo().GetUserID());
            // Closing twice raises nothing; afterwards any use of the device throws INVALID_CALL.
            objDevice.Close();
            objDevice.Close();
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_CALL, () => objDevice.GetDeviceInfo());

            // Reopening with control access works because the exclusive handle was closed above.
            objDevice = Factory.OpenDeviceByMAC(GigEMAC, GX_ACCESS_MODE.GX_ACCESS_CONTROL);
            Assert.Equal(GigESN, objDevice.GetDeviceInfo().GetSN());
            objDevice.Close();
            objDevice = Factory.OpenDeviceByIP(GigEIP, GX_ACCESS_MODE.GX_ACCESS_READONLY);
            Assert.Equal(GigESN, objDevice.GetDeviceInfo().GetSN());
            objDevice.Close();
            // The USB camera keeps its user ID; only the GigE camera was renamed.
            objDevice = Factory.OpenDeviceByUserID("USB3-Mono", GX_ACCESS_MODE.GX_ACCESS_EXCLUSIVE);
            Assert.Equal(UsbSN, objDevice.GetDeviceInfo().GetSN());
            Assert.Same(Factory.GetInterface(2), objDevice.GetParentInterface());

            // Uninit followed by Init invalidates every open device, so the USB handle, never
            // closed, now throws INVALID_CALL.
            Factory.Uninit();
            Factory.Init();
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_CALL, () => objDevice.GetStreamCount());
        }

        [Fact]
        public void ListsMustBeGivenEmpty()
        {
            // listFull holds the two cameras, so it is non-empty for every check below.
            List<IGXDeviceInfo> listFull = new List<IGXDeviceInfo>(Factory.UpdateDeviceList(200));
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => Factory.UpdateDeviceList(200, null));
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => Factory.UpdateDeviceList(200, listFull));
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => Factory.UpdateAllDeviceList(200, null));
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => Factory.UpdateAllDeviceList(200, listFull));
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => Factory.UpdateAllDeviceListEx(0x3, 200, null));
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => Factory.UpdateAllDeviceListEx(0x3, 200, listFull));
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => Factory.GetAllInterfaceInfo(null));
            // A list holding only a null entry is still non-empty, so it is refused too.
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER,
                  () => Factory.GetAllInterfaceInfo(new List<IGXInterfaceInfo> { null }));
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => Factory.GetInterface(1).GetAllDeviceInfo(listFull));
        }

        [Fact]
        public void InterfaceIndexCountsFromOne()
        {
            // Enumerating GEV only leaves one interface, so index 1 exists while 0 and 2 are out
            // of range; the interface list follows the last enumeration's filter.
            Factory.UpdateAllDeviceListEx((ulong)GX_TL_TYPE_LIST.GX_TL_TYPE_GEV, 200, new List<IGXDeviceInfo>());
            Assert.NotNull(Factory.GetInterface(1));
            Fails(GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, () => Factory.GetInterface(0));
            Fails(GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, () => Factory.GetInterface(2));
        }

        [Fact]
        public void OpenRefusesEmptyNamesAndFindsNoUnknownCamera()
        {
            Factory.UpdateDeviceList(200);
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => Factory.OpenDeviceBySN("", GX_ACCESS_MODE.GX_ACCESS_EXCLUSIVE));
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => Factory.OpenDeviceByMAC("", GX_ACCESS_MODE.GX_ACCESS_EXCLUSIVE));
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => Factory.OpenDeviceByIP(null, GX_ACCESS_MODE.GX_ACCESS_EXCLUSIVE));
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => Factory.OpenDeviceByUserID("", GX_ACCESS_MODE.GX_ACCESS_EXCLUSIVE));
            // The two kinds of miss differ: an unknown serial number returns null, while an
            // unknown IP throws NOT_FOUND_DEVICE naming the address in its message.
            Assert.Null(Factory.OpenDeviceBySN("SX9999", GX_ACCESS_MODE.GX_ACCESS_EXCLUSIVE));
            CGalaxyException ex = Fails(GX_STATUS_LIST.GX_STATUS_NOT_FOUND_DEVICE,
                                        () => Factory.OpenDeviceByIP("127.0.0.99", GX_ACCESS_MODE.GX_ACCESS_EXCLUSIVE));
            Assert.Contains("127.0.0.99", ex.Message);
        }

        [Fact]
        public void ExclusiveAndControlAccessAdmitNoSecondSuch()
        {
            IGXDevice objFirst = Open(GigESN, GX_ACCESS_MODE.GX_ACCESS_EXCLUSIVE);
            // While the camera is held exclusively, enumeration reports it as NOACCESS.
            Assert.Equal(GX_ACCESS_STATUS.GX_ACCESS_STATUS_NOACCESS,
                         Assert.Single(Factory.UpdateDeviceList(200), x => x.GetSN() == GigESN).GetAccessStatus());
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_ACCESS, () => Factory.OpenDeviceBySN(GigESN, GX_ACCESS_MODE.GX_ACCESS_EXCLUSIVE));
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_ACCESS, () => Factory.OpenDeviceBySN(GigESN, GX_ACCESS_MODE.GX_ACCESS_CONTROL));
            objFirst.Close();

            // Control access also blocks a second exclusive or control open but still admits a
            // read-only one.
            objFirst = Factory.OpenDeviceBySN(GigESN, GX_ACCESS_MODE.GX_ACCESS_CONTROL);
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_ACCESS, () => Factory.OpenDeviceBySN(GigESN, GX_ACCESS_MODE.GX_ACCESS_EXCLUSIVE));
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_ACCESS, () => Factory.OpenDeviceBySN(GigESN, GX_ACCESS_MODE.GX_ACCESS_CONTROL));
            Assert.NotNull(Factory.OpenDeviceBySN(GigESN, GX_ACCESS_MODE.GX_ACCESS_READONLY));
        }

        [Fact]
        public void OpenByIPOfACameraNotListedReadsTheLocalDevice()
        {
            // Enumerating only U3V leaves the GigE camera unlisted, yet OpenDeviceByIP still
            // reaches it, and its info holds the same values, network-interface fields included,
            // that the full enumeration reported.
            Factory.UpdateAllDeviceListEx((ulong)GX_TL_TYPE_LIST.GX_TL_TYPE_U3V, 200, new List<IGXDeviceInfo>());
            IGXDevice objDevice = Factory.OpenDeviceByIP(GigEIP, GX_ACCESS_MODE.GX_ACCESS_EXCLUSIVE);
            IGXDeviceInfo info = objDevice.GetDeviceInfo();
            Assert.Equal(GigESN, info.GetSN());
            Assert.Equal("SIM-GC64C", info.GetModelName());
            Assert.Equal("SIM-GC64C(SG0001)", info.GetDisplayName());
            Assert.Equal(GigEMAC, info.GetMAC());
            Assert.Equal(GigEIP, info.GetIP());
            Assert.Equal("127.0.0.254", info.GetGateway());
            Assert.Equal("127.0.0.1", info.GetNICIP());
            Assert.Equal("00-AB-12-34-00-00", info.GetNICMAC());
            Assert.Equal("Stand-in GigE network interface", info.GetNICDescription());
            Assert.Equal("GigE-Color", info.GetUserID());
        }
    }
}
