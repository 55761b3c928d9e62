/*
 * Runs the library through one full cycle. Init starts it, the device list is refreshed and
 * printed, and the first camera found is opened by its serial number. Its stream 0 then grabs one
 * frame, and the frame's size, format and first converted pixel are printed. Teardown runs in
 * reverse: image, grab, stream, camera. Uninit sits in the finally block, so it runs on every way
 * out of the try, including the early return when no camera is listed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using GxIAPINET;

namespace GrabOne
{
    /// <summary>
    /// Starts the library, lists the cameras, opens the first, grabs one frame, converts it to
    /// 24-bit colour (B,G,R bytes) and prints what it got.
    /// </summary>
    internal static class Program
    {
        private static int Main()
        {
            IGXFactory objFactory = IGXFactory.GetInstance();
            // Init is called before the try, so Uninit is reached only once Init has returned
            // without throwing.
            objFactory.Init();
            try
            {
                List<IGXDeviceInfo> listDeviceInfo = new List<IGXDeviceInfo>();
                objFactory.UpdateDeviceList(1000, listDeviceInfo);
                foreach (IGXDeviceInfo objInfo in listDeviceInfo)
                {
                    Console.WriteLine("camera {0}: {1}, {2}", objInfo.GetSN(), objInfo.GetModelName(), objInfo.GetDeviceClass());
                }
                // With an empty list the program returns 1; the finally block still calls Uninit.
                if (listDeviceInfo.Count == 0)
                {
                    Console.WriteLine("no camera found");
                    return 1;
                }

                IGXDevice objDevice = objFactory.OpenDeviceBySN(listDeviceInfo[0].GetSN(), GX_ACCESS_MODE.GX_ACCESS_EXCLUSIVE);
                IGXStream objStream = objDevice.OpenStream(0);
                objStream.StartGrab();

                IImageData objImage = objStream.GetImage(1000);
                IntPtr pRGB24 = objImage.ConvertToRGB24(GX_VALID_BIT_LIST.GX_BIT_0_7, GX_BAYER_CONVERT_TYPE_LIST.GX_RAW2RGB_NEIGHBOUR, false);
                byte[] pixel = new byte[3];
                // Only the first three bytes of the converted buffer are copied, which at 24-bit
                // colour make one pixel.
                Marshal.Copy(pRGB24, pixel, 0, 3);
                Console.WriteLine("frame {0}: {1} x {2}, {3}, first pixel B,G,R = {4},{5},{6}",
                    objImage.GetFrameID(), objImage.GetWidth(), objImage.GetHeight(), objImage.GetPixelFormat(),
                    pixel[0], pixel[1], pixel[2]);
                objImage.Destroy();

                objStream.StopGrab();
                objStream.Close();
                objDevice.Close();
                return 0;
            }
            finally
            {
                objFactory.Uninit();
            }
        }
    }
}
