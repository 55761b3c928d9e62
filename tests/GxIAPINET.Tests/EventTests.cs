/*
 * Checks that camera events reach the device's offline, disconnect and reconnect callbacks and its
 * event queue. The first test registers all three callbacks, grabs two frames to fill the event
 * queue, then toggles the GigE camera offline and online through a native call to see which
 * callbacks fire and in what order. The callbacks are also unregistered and the toggle repeated,
 * to show nothing more arrives. The second test checks that unregistering needs a real handle.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using GxIAPINET;
using Xunit;

namespace GxIAPINET.Tests
{
    /// <summary>
    /// Camera events. The stand-in queues one event per frame sent and takes a camera
    /// offline and back through its test-only call (stubs/gxiapi/gx_event.c).
    /// </summary>
    public class EventTests : TestBase
    {
        /// <summary>
        /// Native entry in the GxIAPI library that sets the camera with the given serial offline
        /// (0) or online (1); every call here expects 0 back.
        /// </summary>
        [DllImport("GxIAPI")]
        private static extern int GXStandInSetOnline(string pszSN, int nOnline);

        [Fact]
        public void CameraEventsReachCallbacksAndQueue()
        {
            IGXDevice objDevice = Open(GigESN);
            List<object> listCalls = new List<object>();
            // Each callback receives the string given at registration as its user object, so
            // listCalls records which callbacks fired and in what order.
            GX_DEVICE_OFFLINE_CALLBACK_HANDLE hOffline = objDevice.RegisterDeviceOfflineCallback("offline", objUser => listCalls.Add(objUser));
            objDevice.RegisterDeviceDisconnectCallback("disconnect", objUser => listCalls.Add(objUser));
            objDevice.RegisterDeviceReconnectCallback("reconnect", objUser => listCalls.Add(objUser));

            // With both buffers out the camera has sent two frames, one event each.
            IGXStream objStream = objDevice.OpenStream(0);
            objStream.SetAcqusitionBufferNumber(2);
            objStream.StartGrab();
            IFrameData objFrame = objStream.DQBuf(1000);
            objStream.DQBuf(1000);
            // Each of the two dequeued frames queued one event, so the count is 2; FlushEvent
            // empties the queue again.
            Assert.Equal(2u, objDevice.GetEventNumInQueue());
            objDevice.FlushEvent();
            Assert.Equal(0u, objDevice.GetEventNumInQueue());

            // Going offline fires the offline callback and then the disconnect callback, while the
            // reconnect callback stays quiet until the camera is back.
            Assert.Equal(0, GXStandInSetOnline(GigESN, 0));
            Assert.Equal(new object[] { "offline", "disconnect" }, listCalls);
            // While the camera is offline, queries on the device fail with GX_STATUS_OFFLINE
            // rather than returning a stale count.
            Fails(GX_STATUS_LIST.GX_STATUS_OFFLINE, () => objDevice.GetEventNumInQueue());
            Assert.Equal(0, GXStandInSetOnline(GigESN, 1));
            Assert.Equal(new object[] { "offline", "disconnect", "reconnect" }, listCalls);
            objStream.QBuf(objFrame);
            // The stream survives the reconnect: requeuing the first buffer yields a new frame,
            // numbered 3.
            Assert.Equal(3ul, objStream.DQBuf(1000).GetFrameID());

            objDevice.UnregisterDeviceOfflineCallback(hOffline);
            objDevice.UnregisterDeviceDisconnectCallback();
            objDevice.UnregisterDeviceReconnectCallback();
            // With all three callbacks unregistered, another offline/online cycle must leave
            // listCalls at the three calls recorded earlier.
            Assert.Equal(0, GXStandInSetOnline(GigESN, 0));
            Assert.Equal(0, GXStandInSetOnline(GigESN, 1));
            Assert.Equal(3, listCalls.Count);
        }

        [Fact]
        public void UnregisterOfflineCallbackNeedsAHandle()
        {
            IGXDevice objDevice = Open(UsbSN);
            // A null handle is refused as an invalid parameter rather than ignored.
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => objDevice.UnregisterDeviceOfflineCallback(null));
        }
    }
}
