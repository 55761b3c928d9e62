/*
 * Checks each way of taking frames from an open stream against FrameBytes, which rebuilds a
 * frame's exact payload from its format, size and frame ID. Polling with GetImage, taking and
 * returning buffers with DQBuf and QBuf, callbacks, registered user buffers and chunk data each
 * get a test, along with the calls a stream refuses in the wrong state. Checks that run on a
 * callback thread go through Record into a locked list, and the test thread asserts on that list
 * after WaitFor has seen enough entries.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using GxIAPINET;
using Xunit;

namespace GxIAPINET.Tests
{
    /// <summary>
    /// Grabbing by polling, by buffer queue, by callback, into user buffers; chunk data. Frames
    /// follow the rule at the top of stubs/gxiapi/gx_stream.c; a camera's frame time is its
    /// ExposureTime (10 ms at power-up).
    /// </summary>
    public class StreamTests : TestBase
    {
        /// <summary>
        /// The bytes of frame n by the stand-in's frame rule.
        /// </summary>
        internal static byte[] FrameBytes(GX_PIXEL_FORMAT_ENTRY emFormat, int nWidth, int nHeight, ulong n)
        {
            bool b12 = emFormat == GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO12 || emFormat == GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG12
                || emFormat == GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO12_PACKED;
            // Each sample is 67x + 131y + 29n, reduced mod 4096 for twelve-bit formats or mod 256
            // otherwise; for example x = 1, y = 1, n = 1 gives 227.
            int Sample(int x, int y) => (int)((67UL * (ulong)x + 131UL * (ulong)y + 29UL * n) % (b12 ? 4096UL : 256UL));
            List<byte> listBytes = new List<byte>();
            for (int y = 0; y < nHeight; y++)
            {
                for (int x = 0; x < nWidth; x++)
                {
                    int s = Sample(x, y);
                    switch (emFormat)
                    {
                        case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO12:
                        case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG12:
                            // Little-endian: a sample of 0x9AB becomes 0xAB, then 0x09.
                            listBytes.AddRange(new[] { (byte)s, (byte)(s >> 8) });
                            break;
                        case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO12_PACKED:
                            // ++x consumes the next pixel as well, so each pass writes a pair;
                            // with an odd width, the pair's second sample would lie at x = nWidth,
                            // past the row.
                            int s1 = Sample(++x, y);
                            // Sample 0xABC followed by 0x123 packs into 0xAB, 0x3C, 0x12: the high
                            // eight bits of each sample sit outside, and both low nibbles share
                            // the middle byte.
                            listBytes.AddRange(new[] { (byte)(s >> 4), (byte)((s & 0xF) | ((s1 & 0xF) << 4)), (byte)(s1 >> 4) });
                            break;
                        case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_RGB8:
                            // Channel offsets 0, 85 and 170 wrap in the byte cast, so a sample of
                            // 200 gives 200, 29, 114.
                            listBytes.AddRange(new[] { (byte)s, (byte)(s + 85), (byte)(s + 170) });
                            break;
                        case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8:
                            // BGR8 has the same three values in reverse order.
                            listBytes.AddRange(new[] { (byte)(s + 170), (byte)(s + 85), (byte)s });
                            break;
                        default:
                            // Every other format takes one byte per pixel.
                            listBytes.Add((byte)s);
                            break;
                    }
                }
            }
            return listBytes.ToArray();
        }

        private static void AssertFrame(IBaseData objFrame, GX_PIXEL_FORMAT_ENTRY emFormat, ulong nFrameID)
        {
            Assert.Equal(GX_FRAME_STATUS_LIST.GX_FRAME_STATUS_SUCCESS, objFrame.GetStatus());
            Assert.Equal(emFormat, objFrame.GetPixelFormat());
            Assert.Equal(nFrameID, objFrame.GetFrameID());
            // The whole payload is compared, so a wrong size, pixel or frame ID fails the check.
            byte[] byPixels = new byte[objFrame.GetPayloadSize()];
            Marshal.Copy(objFrame.GetBuffer(), byPixels, 0, byPixels.Length);
            Assert.Equal(FrameBytes(emFormat, (int)objFrame.GetWidth(), (int)objFrame.GetHeight(), nFrameID), byPixels);
        }

        private static void AssertChunk(IBaseData objFrame)
        {
            IGXFeatureControl objChunk = objFrame.GetChunkDataFeatureControl();
            // The chunk values must equal the frame's own ID and timestamp; they are cast because
            // the feature reports a long.
            Assert.Equal((long)objFrame.GetFrameID(), objChunk.GetIntFeature("ChunkFrameID").GetValue());
            Assert.Equal((long)objFrame.GetTimeStamp(), objChunk.GetIntFeature("ChunkTimestamp").GetValue());
        }

        /// <summary>
        /// Runs a check on the callback thread and records "ok" or its failure for the test thread.
        /// </summary>
        private static void Record(List<string> listResults, Action check)
        {
            string strResult = "ok";
            try
            {
                // An exception on the callback thread would never reach xUnit, so its message is
                // kept instead.
                check();
            }
            catch (Exception ex)
            {
                strResult = ex.Message;
            }
            // The callback thread adds entries while the test thread counts them.
            lock (listResults)
            {
                listResults.Add(strResult);
            }
        }

        internal static void WaitFor(Func<bool> condition)
        {
            // Polls for up to 3000 ms and fails the test if the condition is still false.
            Assert.True(SpinWait.SpinUntil(condition, 3000));
        }

        [Fact]
        public void GrabByPolling()
        {
            IGXDevice objDevice = Open(GigESN);
            IGXFeatureControl objRemote = objDevice.GetRemoteFeatureControl();
            objRemote.GetEnumFeature("PixelFormat").SetValue("BGR8");
            objRemote.GetIntFeature("Width").SetValue(32);
            Assert.Equal(1u, objDevice.GetStreamCount());
            IGXStream objStream = objDevice.OpenStream(0);
            // BGR8 at width 32 and height 48 is 32 × 48 × 3 = 4608 bytes.
            Assert.Equal(32ul * 48 * 3, objStream.GetPayloadSize());
            uint nPacketSize = objStream.GetOptimalPacketSize();
            Assert.Equal(8192u, nPacketSize);
            // The reported optimum is written back to the camera before grabbing.
            objRemote.GetIntFeature("GevSCPSPacketSize").SetValue(nPacketSize);
            objStream.SetAcqusitionBufferNumber(3);
            Assert.Equal(3, objStream.GetFeatureControl().GetIntFeature("StreamAnnouncedBufferCount").GetValue());

            objStream.StartGrab();
            IImageData objFirst = objStream.GetImage(1000);
            IImageData objSecond = objStream.GetImage(1000);
            Assert.Equal(32ul, objSecond.GetWidth());
            Assert.Equal(48ul, objSecond.GetHeight());
            AssertFrame(objFirst, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8, 1);
            AssertFrame(objSecond, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8, 2);
            // Frames come 10 ms apart, and the timestamps must differ by at least 10,000,000
            // ticks.
            Assert.True(objSecond.GetTimeStamp() - objFirst.GetTimeStamp() >= 10000000);

            // Frames 3 to 5 fill the three buffers (one event each); FlushQueue drops them.
            WaitFor(() => objDevice.GetEventNumInQueue() == 5);
            objStream.FlushQueue();
            // The next frame is 6, so the three flushed frames are never returned.
            AssertFrame(objStream.GetImage(1000), GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8, 6);
            objStream.StopGrab();
            objFirst.Destroy();
            objSecond.Destroy();
        }

        [Fact]
        public void GrabByBufferQueue()
        {
            IGXDevice objDevice = Open(UsbSN);
            objDevice.GetRemoteFeatureControl().GetEnumFeature("PixelFormat").SetValue("Mono12Packed");
            IGXStream objStream = objDevice.OpenStream(0);
            objStream.SetAcqusitionBufferNumber(2);
            objStream.StartGrab();
            IFrameData objFirst = objStream.DQBuf(1000);
            IFrameData objSecond = objStream.DQBuf(1000);
            // Mono12Packed puts two pixels in three bytes: 64 × 48 × 3 / 2 = 4608.
            Assert.Equal(64ul * 48 * 3 / 2, objSecond.GetPayloadSize());
            AssertFrame(objFirst, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO12_PACKED, 1);
            AssertFrame(objSecond, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO12_PACKED, 2);

            // Both buffers are out: frame 3 comes only into the buffer QBuf gives back.
            objStream.QBuf(objFirst);
            AssertFrame(objStream.DQBuf(1000), GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO12_PACKED, 3);
            objStream.StopGrab();
        }

        [Fact]
        public void GrabByCallback()
        {
            IGXDevice objDevice = Open(GigESN);
            objDevice.GetRemoteFeatureControl().GetEnumFeature("PixelFormat").SetValue("BayerRG12");
            IGXStream objStream = objDevice.OpenStream(0);
            object objParam = new object();
            // Recorded so that the callback can check it runs on a different thread.
            int nTestThread = Environment.CurrentManagedThreadId;
            List<string> listResults = new List<string>();
            objStream.RegisterCaptureCallback(objParam, (objUser, objFrame) =>
                Record(listResults, () =>
                {
                    Assert.Same(objParam, objUser);
                    Assert.NotEqual(Environment.CurrentManagedThreadId, nTestThread);
                    // The count is read before Record adds this result, so the n-th callback
                    // expects frame n; this relies on callbacks running one at a time.
                    AssertFrame(objFrame, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG12, (ulong)listResults.Count + 1);
                }));
            objStream.StartGrab();
            WaitFor(() => { lock (listResults) { return listResults.Count >= 3; } });
            objStream.UnregisterCaptureCallback();
            int nCount = listResults.Count;
            Thread.Sleep(50);
            // No entry arrives in the 50 ms after unregistering, even though grabbing goes on.
            Assert.Equal(nCount, listResults.Count);
            Assert.All(listResults, strResult => Assert.Equal("ok", strResult));
            // Grabbing is stopped only after the callback is gone.
            objStream.StopGrab();
        }

        [Fact]
        public void GrabIntoUserBuffers()
        {
            IGXDevice objDevice = Open(UsbSN);
            IGXStream objStream = objDevice.OpenStream(0);
            IIntFeature objAnnounced = objStream.GetFeatureControl().GetIntFeature("StreamAnnouncedBufferCount");
            uint nSize = (uint)objStream.GetPayloadSize();
            IntPtr pBuffer = Marshal.AllocHGlobal((int)nSize);
            try
            {
                objStream.RegisterBuffer(pBuffer, nSize, new IntPtr(0x5A));
                // Registering one buffer raises the announced count from 5 to 6.
                Assert.Equal(6, objAnnounced.GetValue());
                objStream.StartGrab();
                IFrameData objFrame = objStream.DQBuf(1000);
                Assert.Equal(pBuffer, objFrame.GetBuffer());
                Assert.Equal(new IntPtr(0x5A), objFrame.GetUserParam());
                AssertFrame(objFrame, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO8, 1);
                // The buffer is returned before StopGrab, so it is not held when it is
                // unregistered.
                objStream.QBuf(objFrame);
                objStream.StopGrab();

                objStream.UnRegisterBuffer(pBuffer);
                // After unregistering, the count is back to 5, and later frames arrive in the
                // library's own buffers with a zero user parameter.
                Assert.Equal(5, objAnnounced.GetValue());
                objStream.StartGrab();
                objFrame = objStream.DQBuf(1000);
                Assert.NotEqual(pBuffer, objFrame.GetBuffer());
                Assert.Equal(IntPtr.Zero, objFrame.GetUserParam());
            }
            finally
            {
                // The device is closed, which also stops the second grab, before the memory it
                // could still write to is freed.
                objDevice.Close();
                Marshal.FreeHGlobal(pBuffer);
            }
        }

        [Fact]
        public void ChunkDataCarriesFrameIdAndTimestamp()
        {
            IGXDevice objDevice = Open(UsbSN);
            IGXStream objStream = objDevice.OpenStream(0);
            objStream.StartGrab();
            IImageData objPlain = objStream.GetImage(1000);
            // With chunk mode off, a frame has no chunk feature control.
            Fails(GX_STATUS_LIST.GX_STATUS_NOT_IMPLEMENTED, () => objPlain.GetChunkDataFeatureControl());

            objDevice.GetRemoteFeatureControl().GetBoolFeature("ChunkModeActive").SetValue(true);
            // Frames queued before chunk mode was switched on are dropped, so the next image
            // carries chunk data.
            objStream.FlushQueue();
            AssertChunk(objStream.GetImage(1000));
            IFrameData objFrame = objStream.DQBuf(1000);
            AssertChunk(objFrame);
            objStream.QBuf(objFrame);
            objStream.StopGrab();

            List<string> listResults = new List<string>();
            // The callback route is checked too, with a null user parameter.
            objStream.RegisterCaptureCallback(null, (objUser, objCallbackFrame) =>
                Record(listResults, () => AssertChunk(objCallbackFrame)));
            objStream.StartGrab();
            WaitFor(() => { lock (listResults) { return listResults.Count >= 3; } });
            objStream.StopGrab();
            Assert.All(listResults, strResult => Assert.Equal("ok", strResult));
        }

        [Fact]
        public void StreamCallsOutOfTurnAreRefused()
        {
            IGXDevice objDevice = Open(GigESN);
            // Valid indexes run from 0 to GetStreamCount() − 1.
            Fails(GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, () => objDevice.OpenStream(objDevice.GetStreamCount()));
            IGXStream objStream = objDevice.OpenStream(0);
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => objStream.SetAcqusitionBufferNumber(0));
            // Before StartGrab, taking a buffer is refused, and so is returning one.
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_CALL, () => objStream.DQBuf(10));
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_CALL, () => objStream.QBuf(null));

            objStream.SetAcqusitionBufferNumber(1);
            objStream.StartGrab();
            // The buffer count cannot change while grabbing.
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_CALL, () => objStream.SetAcqusitionBufferNumber(2));
            IFrameData objFrame = objStream.DQBuf(1000);
            // With the only buffer already taken, another DQBuf is refused as out of range rather
            // than timing out.
            Fails(GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, () => objStream.DQBuf(10));
            objStream.QBuf(objFrame);
            objStream.StopGrab();

            objStream.RegisterCaptureCallback(null, (objUser, objCallbackFrame) => { });
            // While a callback is registered, both polling routes are refused.
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_CALL, () => objStream.GetImage(10));
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_CALL, () => objStream.DQBuf(10));
            objStream.UnregisterCaptureCallback();
        }

        [Fact]
        public void GetImageNoThrowGivesNullWhereGetImageThrows()
        {
            IGXDevice objDevice = Open(UsbSN);
            IGXStream objStream = objDevice.OpenStream(0);
            // This stream gives no packet size, unlike the GigE stream that reports 8192.
            Fails(GX_STATUS_LIST.GX_STATUS_NOT_IMPLEMENTED, () => objStream.GetOptimalPacketSize());
            CGalaxyException ex = Fails(GX_STATUS_LIST.GX_STATUS_INVALID_CALL, () => objStream.GetImage(10));
            Assert.Contains("not grabbing", ex.Message);
            // GetImageNoThrow returns null both when not grabbing and on timeout.
            Assert.Null(objStream.GetImageNoThrow(10));

            // One frame a second: no frame comes within 20 ms.
            objDevice.GetRemoteFeatureControl().GetFloatFeature("ExposureTime").SetValue(1000000);
            objStream.StartGrab();
            Fails(GX_STATUS_LIST.GX_STATUS_TIMEOUT, () => objStream.GetImage(20));
            Assert.Null(objStream.GetImageNoThrow(20));
            objStream.StopGrab();
        }

        [Fact]
        public void CloseStopsGrabbingAndRefusesLaterCalls()
        {
            IGXDevice objDevice = Open(GigESN, GX_ACCESS_MODE.GX_ACCESS_CONTROL);
            // This handle has control access and starts the grab.
            objDevice.OpenStream(0).StartGrab();
            IGXStream objWatched = Open(GigESN, GX_ACCESS_MODE.GX_ACCESS_READONLY).OpenStream(0);
            // The read-only handle on the same camera sees frames from that grab.
            objWatched.GetImage(1000);
            // Closing the controlling handle stops the grab, and the closed handle refuses later
            // calls.
            objDevice.Close();
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_CALL, () => objDevice.GetStreamCount());

            // The camera, still open through the second handle, no longer grabs.
            CGalaxyException ex = Fails(GX_STATUS_LIST.GX_STATUS_INVALID_CALL, () => objWatched.GetImage(10));
            Assert.Contains("not grabbing", ex.Message);
        }
    }
}
