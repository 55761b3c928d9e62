/*
 * Checks image processing against bytes the tests compute themselves: ExpectedLut rebuilds the
 * lightness, contrast and gamma table and Map runs input through it, so each check is a table
 * lookup of a known input. Inputs are either frames grabbed from opened cameras or unmanaged
 * copies made by Native, which records every block in m_listBuffers so that Dispose frees them
 * once the test ends. A config changed inside a per-frame loop is Reset at the end of each pass,
 * so the next frame starts from the defaults that the first assertions depend on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using GxIAPINET;
using Xunit;

namespace GxIAPINET.Tests
{
    /// <summary>
    /// Processing configuration, frame processing, stand-alone processing, LUT functions,
    /// flat-field correction. Expected bytes follow the rules at the top of
    /// stubs/dximageproc/dx_process.c and dx_ffc.c.
    /// </summary>
    public class ProcessTests : TestBase
    {
        /// <summary>
        /// Every block from Native, kept so that Dispose can free it; Add is only called from the
        /// test thread.
        /// </summary>
        private readonly List<IntPtr> m_listBuffers = new List<IntPtr>();

        public override void Dispose()
        {
            foreach (IntPtr p in m_listBuffers)
            {
                // Freed before base.Dispose, after the test body has finished using the pointers.
                Marshal.FreeHGlobal(p);
            }
            base.Dispose();
        }

        /// <summary>
        /// Unmanaged copy of data, or a zeroed block of size bytes, freed after the test.
        /// </summary>
        private IntPtr Native(byte[] data, int size = 0)
        {
            // Math.Max sizes the block for whichever is larger; with data null, a zero array of
            // size bytes is copied, which is what makes the block zeroed.
            IntPtr p = Marshal.AllocHGlobal(Math.Max(size, data?.Length ?? 0));
            m_listBuffers.Add(p);
            byte[] bytes = data ?? new byte[size];
            Marshal.Copy(bytes, 0, p, bytes.Length);
            return p;
        }


        private static byte Clamp8(double v)
        {
            // Halves round up, unlike Math.Round's default banker's rounding: 221.5 gives 222
            // rather than 222 or 221 by parity, and 2.5 gives 3, not 2. The result is then clamped
            // to 0..255.
            return (byte)Math.Clamp(Math.Round(v, MidpointRounding.AwayFromZero), 0, 255);
        }

        /// <summary>
        /// The documented table: lightness, then contrast, then gamma.
        /// </summary>
        private static byte[] ExpectedLut(int nContrast, double dGamma, int nLightness)
        {
            byte[] lut = new byte[256];
            for (int i = 0; i < 256; i++)
            {
                // Worked entry for contrast 30, gamma 2, lightness 0 and i = 200: v = 200, then
                // 128 + 72 × 1.3 = 221.6 → 222, then 255 × √(222/255) = 237.93 → 238.
                int v = Math.Clamp(i + nLightness, 0, 255);
                v = Clamp8(128 + (v - 128) * (100 + nContrast) / 100.0);
                // Each stage is rounded and clamped separately, so the table matches only if the
                // library also rounds between stages.
                lut[i] = Clamp8(255 * Math.Pow(v / 255.0, 1 / dGamma));
            }
            return lut;
        }

        /// <summary>
        /// Only the input pointer, size and source format are filled; every other field keeps its
        /// default value.
        /// </summary>
        private static GX_IMAGE_INFO Info(IntPtr p, uint nWidth, uint nHeight, GX_PIXEL_FORMAT_ENTRY emFormat)
        {
            GX_IMAGE_INFO stInfo = new GX_IMAGE_INFO();
            stInfo.pInputBuffer = p;
            stInfo.nWidth = nWidth;
            stInfo.nHeight = nHeight;
            stInfo.emSrcFormat = emFormat;
            return stInfo;
        }

        /// <summary>
        /// The output has one byte per input byte, each replaced by arrLut at that value.
        /// </summary>
        private static byte[] Map(byte[] arrLut, byte[] data)
        {
            return Array.ConvertAll(data, b => arrLut[b]);
        }

        [Fact]
        public void FramesAreProcessedByImageProcessAndImageImprovment()
        {
            // Colour correction off and lightness 0: the result is the frame's bilinear BGR
            // conversion (one channel of it for mono) through the contrast and gamma table,
            // flipped for colour (IFrameData's mono processing has no flip step).
            IGXDevice objColour = Open(GigESN);
            IGXDevice objMono = Factory.OpenDeviceBySN(UsbSN, GX_ACCESS_MODE.GX_ACCESS_EXCLUSIVE);
            IImageProcessConfig objCfg = objColour.CreateImageProcessConfig();
            IGXImageProcess objProcess = Factory.CreateImageProcess();
            objCfg.EnableColorCorrection(false);
            objCfg.SetGammaParam(2.0);
            objCfg.SetContrastParam(30);
            objCfg.SetConvertType(GX_BAYER_CONVERT_TYPE_LIST.GX_RAW2RGB_BILINEAR);
            byte[] arrLut = ExpectedLut(30, 2.0, 0);
            foreach (string strFormat in new[] { "BayerRG8", "BayerRG12", "RGB8", "BGR8", "Mono8", "Mono12", "Mono12Packed" })
            {
                // Twelve-bit formats keep bits 4..11, the top eight of twelve; eight-bit formats
                // keep bits 0..7.
                GX_VALID_BIT_LIST emBits = strFormat.Contains("12") ? GX_VALID_BIT_LIST.GX_BIT_4_11 : GX_VALID_BIT_LIST.GX_BIT_0_7;
                objCfg.SetValidBit(emBits);
                // The flip is set only for colour formats, matching the mono path that has no flip
                // step.
                bool bFlip = !strFormat.StartsWith("Mono");
                objCfg.EnableConvertFlip(bFlip);
                foreach (IBaseData objFrame in Grab(strFormat.StartsWith("Mono") ? objMono : objColour, strFormat))
                {
                    // Three bytes per pixel, the size of the BGR conversion that the expected
                    // bytes start from.
                    int nSize = (int)(objFrame.GetWidth() * objFrame.GetHeight()) * 3;
                    byte[] arrExpected = Map(arrLut, Read(objFrame.ConvertToRGB24(emBits, GX_BAYER_CONVERT_TYPE_LIST.GX_RAW2RGB_BILINEAR, bFlip), nSize));
                    if (strFormat.StartsWith("Mono"))
                    {
                        nSize /= 3;
                        // A mono result has one byte per pixel, so only the first byte of each
                        // converted triple is kept.
                        arrExpected = arrExpected.Where((b, i) => i % 3 == 0).ToArray();
                    }
                    // Both routes, the frame's own ImageProcess and ImageImprovment into a user
                    // buffer, must give the same bytes.
                    Assert.Equal(arrExpected, Read(objFrame.ImageProcess(objCfg), nSize));
                    IntPtr pOut = Native(null, nSize);
                    objProcess.ImageImprovment(objFrame, pOut, objCfg);
                    Assert.Equal(arrExpected, Read(pOut, nSize));
                }
            }
        }

        [Fact]
        public void ImageProcessKeepsItsResultUntilATableSettingChanges()
        {
            IGXDevice objDevice = Open(UsbSN);
            IImageProcessConfig objCfg = objDevice.CreateImageProcessConfig();
            foreach (IBaseData objFrame in Grab(objDevice, "Mono8"))
            {
                int nSize = (int)(objFrame.GetWidth() * objFrame.GetHeight());
                byte[] arrRaw = Read(objFrame.GetBuffer(), nSize);
                IntPtr pResult = objFrame.ImageProcess(objCfg);
                // A fresh default config yields the raw pixels: an identity table and no flip for
                // mono.
                Assert.Equal(arrRaw, Read(pResult, nSize));

                // A mark in the result survives a repeat with the same settings.
                byte mark = (byte)~Marshal.ReadByte(pResult);
                Marshal.WriteByte(pResult, mark);
                // The same pointer and the surviving mark show the second call returned the stored
                // result without recomputing it.
                Assert.Equal(pResult, objFrame.ImageProcess(objCfg));
                Assert.Equal(mark, Marshal.ReadByte(pResult));

                // Changing gamma alone forces a new table, so the output must now be remapped from
                // the raw bytes.
                objCfg.SetGammaParam(2.0);
                Assert.Equal(Map(ExpectedLut(0, 2.0, 0), arrRaw), Read(objFrame.ImageProcess(objCfg), nSize));
                objCfg.SetContrastParam(-40);
                Assert.Equal(Map(ExpectedLut(-40, 2.0, 0), arrRaw), Read(objFrame.ImageProcess(objCfg), nSize));
                // Reset at the end of each pass keeps the identity assertion true for the next
                // grabbed frame.
                objCfg.Reset();

                Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => objFrame.ImageProcess(null));
            }
        }

        [Fact]
        public void ColourSettingsRefreshTheResultOfAColourFrame()
        {
            IGXDevice objDevice = Open(GigESN);
            IImageProcessConfig objCfg = objDevice.CreateImageProcessConfig();
            foreach (IBaseData objFrame in Grab(objDevice, "BayerRG8"))
            {
                int nSize = (int)(objFrame.GetWidth() * objFrame.GetHeight() * 3);
                byte[] arrColour = Read(objFrame.ImageProcess(objCfg), nSize);
                // With saturation 0, every pixel comes out grey, so the three bytes of each BGR
                // triple must be equal.
                objCfg.SetSaturationParam(0);
                byte[] arrGrey = Read(objFrame.ImageProcess(objCfg), nSize);
                Assert.NotEqual(arrColour, arrGrey);
                for (int i = 0; i < nSize; i += 3)
                {
                    Assert.True(arrGrey[i] == arrGrey[i + 1] && arrGrey[i + 1] == arrGrey[i + 2]);
                }
                // Reset so that the next frame's first result is again computed with full
                // saturation.
                objCfg.Reset();
            }
        }

        [Fact]
        public void SpecialFunctionCalculatesAndReadsLuts()
        {
            IGXImageSpecialFunction objFunction = Factory.CreateImageSpecialFunction();
            int nLength = 0;
            // Passing IntPtr.Zero only reports the table length, 256; the second call fills a
            // buffer of that size.
            objFunction.CalculaLut(20, 2.2, -10, IntPtr.Zero, ref nLength);
            Assert.Equal(256, nLength);
            IntPtr pLut = Native(null, nLength);
            objFunction.CalculaLut(20, 2.2, -10, pLut, ref nLength);
            // Lightness is applied first: for i = 0, v = clamp(−10) = 0, then 128 − 128 × 1.2 =
            // −25.6 → −26 → 0, and gamma keeps 0.
            Assert.Equal(ExpectedLut(20, 2.2, -10), Read(pLut, 256));

            string strPath = Path.GetTempFileName();
            try
            {
                byte[] arrTable = new byte[256];
                for (int i = 0; i < 256; i++)
                {
                    // A descending table, unlike the identity, so the bytes read back can only
                    // have come from the file.
                    arrTable[i] = (byte)(255 - i);
                }
                File.WriteAllBytes(strPath, arrTable);
                objFunction.ReadLutFile(strPath, pLut, ref nLength);
                Assert.Equal(256, nLength);
                Assert.Equal(arrTable, Read(pLut, 256));

                // A file one byte short of 256 is refused.
                File.WriteAllBytes(strPath, new byte[255]);
                Fails(GX_STATUS_LIST.GX_STATUS_ERROR, () => objFunction.ReadLutFile(strPath, pLut, ref nLength));
            }
            finally
            {
                File.Delete(strPath);
            }
            // Once the file is deleted, reading it also fails with the generic error status.
            Fails(GX_STATUS_LIST.GX_STATUS_ERROR, () => objFunction.ReadLutFile(strPath, pLut, ref nLength));
        }

        [Fact]
        public void StandAloneProcessingOfMonoBayerAndDefects()
        {
            IGXDevice objDevice = Open(GigESN);
            IImageProcessConfig objCfg = objDevice.CreateImageProcessConfig();
            IGXImageProcess objProcess = Factory.CreateImageProcess();

            // Mono8: the combined table of the config, then the rows flipped.
            byte[] arrMono = new byte[8 * 4];
            for (int i = 0; i < arrMono.Length; i++)
            {
                // Values 0, 7, … 217 fit in a byte, so no pixel wraps.
                arrMono[i] = (byte)(i * 7);
            }
            objCfg.SetGammaParam(2.0);
            objCfg.SetContrastParam(30);
            objCfg.EnableConvertFlip(true);
            GX_IMAGE_INFO stInfo = Info(Native(arrMono), 8, 4, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO8);
            // 96 bytes, reused as the output for every later case here; the largest of them, the 8
            // × 8 defect output, needs 64.
            IntPtr pOut = Native(null, 8 * 4 * 3);
            objProcess.ImageImprovment(ref stInfo, pOut, objCfg);
            int nLength = 256;
            IntPtr pLut = Native(null, nLength);
            // The expected table comes from the library's own CalculaLut with the same contrast
            // and gamma, not from ExpectedLut.
            objProcess.CalculaLut(30, 2.0, 0, pLut, ref nLength);
            byte[] arrLut = Read(pLut, 256);
            byte[] arrResult = Read(pOut, arrMono.Length);
            for (int i = 0; i < arrMono.Length; i++)
            {
                // Output row r holds input row 3 − r: for i = 0, the input index is 24, so the
                // byte is arrLut[168].
                Assert.Equal(arrLut[arrMono[(3 - i / 8) * 8 + i % 8]], arrResult[i]);
            }

            // Reset restores the identity table and no flip.
            objCfg.Reset();
            objProcess.ImageImprovment(ref stInfo, pOut, objCfg);
            Assert.Equal(arrMono, Read(pOut, arrMono.Length));

            // BayerRG8 with R 200, G 100, B 50 everywhere: B,G,R output through the table.
            objCfg.EnableColorCorrection(false);
            objCfg.SetGammaParam(0.5);
            byte[] arrBayer = new byte[4 * 4];
            for (int i = 0; i < arrBayer.Length; i++)
            {
                int x = i % 4, y = i / 4;
                // RG mosaic: red 200 where x and y are both even, blue 50 where both are odd, and
                // green 100 elsewhere. With each colour constant, every interpolated pixel should
                // carry the same three values.
                arrBayer[i] = (byte)((x % 2 == 0 && y % 2 == 0) ? 200 : (x % 2 == 1 && y % 2 == 1) ? 50 : 100);
            }
            stInfo = Info(Native(arrBayer), 4, 4, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG8);
            objProcess.ImageImprovment(ref stInfo, pOut, objCfg);
            arrLut = ExpectedLut(0, 0.5, 0);
            // With gamma 0.5, an entry is v² / 255, so B, G, R become 2500/255 = 9.8 → 10,
            // 10000/255 = 39.2 → 39, and 40000/255 = 156.9 → 157.
            byte[] arrPixel = { arrLut[50], arrLut[100], arrLut[200] };
            arrResult = Read(pOut, 4 * 4 * 3);
            for (int i = 0; i < arrResult.Length; i++)
            {
                Assert.Equal(arrPixel[i % 3], arrResult[i]);
            }

            // RGB8 (200, 100, 50) with the camera's matrix (40/32 on the diagonal, -4/32 off it)
            // gives B,G,R 25, 94, 231; saturation 0 on Bayer input gives grey.
            objCfg.Reset();
            byte[] arrRGB = new byte[2 * 2 * 3];
            for (int i = 0; i < arrRGB.Length; i++)
            {
                arrRGB[i] = new byte[] { 200, 100, 50 }[i % 3];
            }
            stInfo = Info(Native(arrRGB), 2, 2, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_RGB8);
            objProcess.ImageImprovment(ref stInfo, pOut, objCfg);
            arrResult = Read(pOut, arrRGB.Length);
            for (int i = 0; i < arrResult.Length; i++)
            {
                // Traced through the matrix: R = (40·200 − 4·100 − 4·50)/32 = 231.25 → 231, G =
                // (4000 − 800 − 200)/32 = 93.75 → 94, B = (2000 − 800 − 400)/32 = 25.
                Assert.Equal(new byte[] { 25, 94, 231 }[i % 3], arrResult[i]);
            }
            objCfg.SetSaturationParam(0);
            stInfo = Info(Native(arrBayer), 4, 4, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG8);
            objProcess.ImageImprovment(ref stInfo, pOut, objCfg);
            arrResult = Read(pOut, 4 * 4 * 3);
            Assert.All(arrResult, b => Assert.Equal(arrResult[0], b));
            // A uniform grey that is not 100 shows the grey is not just the green plane copied.
            Assert.NotEqual(100, arrResult[0]);

            // Static defect: a ramp with a hot pixel at image (3, 2), sensor (5, 3) of a 16-wide
            // sensor; same-colour Bayer neighbours lie two pixels away.
            byte[] arrRamp = new byte[8 * 8];
            for (int i = 0; i < arrRamp.Length; i++)
            {
                int x = i % 8, y = i / 8;
                // The hot pixel at (3, 2) would be 50 + 30 + 40 = 120.
                arrRamp[i] = (byte)((x % 2) * 50 + 10 * x + 20 * y);
            }
            byte[] arrExpected = (byte[])arrRamp.Clone();
            // Index 2 × 8 + 3 is image pixel (3, 2).
            arrRamp[2 * 8 + 3] = 255;
            GX_STATIC_DEFECT_CORRECTION stDefect = new GX_STATIC_DEFECT_CORRECTION();
            stDefect.nImgWidth = 8;
            stDefect.nImgHeight = 8;
            stDefect.nImgOffsetX = 2;
            // The offsets map image (3, 2) onto sensor (2 + 3, 1 + 2) = (5, 3).
            stDefect.nImgOffsetY = 1;
            stDefect.nImgWidthMax = 16;
            stDefect.emActualBits = GX_ACTUAL_BITS.GX_ACTUAL_BITS_8;
            stDefect.nBayerType = GX_PIXEL_COLOR_FILTER.BAYERRG;
            // One sensor index, y × width max + x = 3 × 16 + 5 = 53, written as a four-byte uint.
            IntPtr pDefects = Native(BitConverter.GetBytes(3u * 16 + 5));
            // The last argument, 4, equals the byte size of that one-entry list; 0 is refused in
            // the null-argument test.
            objProcess.StaticDefectCorrection(Native(arrRamp), pOut, stDefect, pDefects, 4);
            // The repaired pixel equals the ramp value, because same-colour neighbours average to
            // it: (1, 2) and (5, 2) give (100 + 140)/2 = 120, and (3, 0) and (3, 4) give (80 +
            // 160)/2 = 120.
            Assert.Equal(arrExpected, Read(pOut, arrRamp.Length));

            // Two threads share the instance, each with its own config and Mono10 frame (bits 2..9
            // kept), and each gets its own frame's pixels back.
            Action[] arrRuns = new[] { 10, 200 }.Select(v =>
            {
                IImageProcessConfig objOwn = objDevice.CreateImageProcessConfig();
                objOwn.SetValidBit(GX_VALID_BIT_LIST.GX_BIT_2_9);
                // Each Mono10 pixel is v << 2 in two bytes; keeping bits 2..9 shifts it back, so
                // 40 → 10 and 800 → 200.
                GX_IMAGE_INFO stOwn = Info(Native(Enumerable.Repeat(BitConverter.GetBytes((ushort)(v << 2)), 64 * 48).SelectMany(b => b).ToArray()), 64, 48, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO10);
                IntPtr pOwn = Native(null, 64 * 48);
                return (Action)(() =>
                {
                    // Both threads hammer the one instance at the same time, so any state mixed
                    // between configs would show up as the other thread's value.
                    for (int i = 0; i < 300; i++)
                    {
                        objProcess.ImageImprovment(ref stOwn, pOwn, objOwn);
                        Assert.All(Read(pOwn, 64 * 48), b => Assert.Equal(v, b));
                    }
                });
            }).ToArray();
            System.Threading.Tasks.Parallel.Invoke(arrRuns);
        }

        [Fact]
        public void ConfigSettersRefuseValuesJustOutsideTheirRange()
        {
            // Each setter accepts both ends of its range and refuses the next value past either
            // end.
            IImageProcessConfig objCfg = Open(GigESN).CreateImageProcessConfig();
            objCfg.SetSharpenParam(0.1);
            objCfg.SetSharpenParam(5.0);
            objCfg.SetContrastParam(-50);
            objCfg.SetContrastParam(100);
            objCfg.SetGammaParam(0.1);
            objCfg.SetGammaParam(10.0);
            objCfg.SetLightnessParam(-150);
            objCfg.SetLightnessParam(150);
            objCfg.SetSaturationParam(0);
            objCfg.SetSaturationParam(128);
            Fails(GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, () => objCfg.SetSharpenParam(0.09));
            Fails(GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, () => objCfg.SetSharpenParam(5.01));
            Fails(GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, () => objCfg.SetContrastParam(-51));
            Fails(GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, () => objCfg.SetContrastParam(101));
            Fails(GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, () => objCfg.SetGammaParam(0.09));
            Fails(GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, () => objCfg.SetGammaParam(10.01));
            Fails(GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, () => objCfg.SetLightnessParam(-151));
            Fails(GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, () => objCfg.SetLightnessParam(151));
            Fails(GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, () => objCfg.SetSaturationParam(-1));
            Fails(GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, () => objCfg.SetSaturationParam(129));
            // After the refused calls, each getter still returns the last accepted value, the top
            // of its range.
            Assert.Equal(5.0, objCfg.GetSharpenParam());
            Assert.Equal(100, objCfg.GetContrastParam());
            Assert.Equal(10.0, objCfg.GetGammaParam());
            Assert.Equal(150, objCfg.GetLightnessParam());
            Assert.Equal(128, objCfg.GetSaturationParam());
        }

        [Fact]
        public void EnableAccelerateThrowsExactlyWithoutSsse3()
        {
            IImageProcessConfig objCfg = Open(GigESN).CreateImageProcessConfig();
            // The expected outcome follows the host CPU as reported by .NET, not a fixed answer.
            if (System.Runtime.Intrinsics.X86.Ssse3.IsSupported)
            {
                objCfg.EnableAccelerate(true);
                Assert.True(objCfg.IsAccelerate());
            }
            else
            {
                Fails(GX_STATUS_LIST.GX_STATUS_INVALID_CALL, () => objCfg.EnableAccelerate(true));
                // A refused enable leaves acceleration off.
                Assert.False(objCfg.IsAccelerate());
            }
            // Disabling is accepted whether or not the CPU supports SSSE3.
            objCfg.EnableAccelerate(false);
            Assert.False(objCfg.IsAccelerate());
        }

        [Fact]
        public void StandAloneProcessingRefusesNullArguments()
        {
            IImageProcessConfig objCfg = Open(GigESN).CreateImageProcessConfig();
            IGXImageProcess objProcess = Factory.CreateImageProcess();
            // The 64-byte block serves as input, output and defect list, so that each call below
            // differs from a working call only in the argument being tested.
            IntPtr pBuffer = Native(null, 64);
            GX_IMAGE_INFO stInfo = Info(pBuffer, 8, 8, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO8);
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => objProcess.ImageImprovment(ref stInfo, IntPtr.Zero, objCfg));
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => objProcess.ImageImprovment(ref stInfo, pBuffer, null));

            GX_STATIC_DEFECT_CORRECTION stDefect = new GX_STATIC_DEFECT_CORRECTION();
            stDefect.nImgWidth = 8;
            stDefect.nImgHeight = 8;
            stDefect.nImgWidthMax = 8;
            stDefect.emActualBits = GX_ACTUAL_BITS.GX_ACTUAL_BITS_8;
            // Null input, null output, a null defect list and a zero list length are each refused.
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => objProcess.StaticDefectCorrection(IntPtr.Zero, pBuffer, stDefect, pBuffer, 4));
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => objProcess.StaticDefectCorrection(pBuffer, IntPtr.Zero, stDefect, pBuffer, 4));
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => objProcess.StaticDefectCorrection(pBuffer, pBuffer, stDefect, IntPtr.Zero, 4));
            Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => objProcess.StaticDefectCorrection(pBuffer, pBuffer, stDefect, pBuffer, 0));
        }

        [Fact]
        public void FlatFieldCorrectionEvensOutAPatch()
        {
            const int nWidth = 32, nHeight = 16;
            byte[] arrBright = new byte[nWidth * nHeight];
            byte[] arrDark = new byte[nWidth * nHeight];
            byte[] arrScene = new byte[nWidth * nHeight];
            for (int i = 0; i < arrBright.Length; i++)
            {
                // The patch covers columns 8..15 of rows 0..7, exactly one 8 × 8 block at the
                // block size used below.
                bool bPatch = i % nWidth >= 8 && i % nWidth < 16 && i / nWidth < 8;
                arrBright[i] = (byte)(bPatch ? 150 : 200);
                arrDark[i] = 10;
                // Each scene value lies half-way between dark and bright: 80 − 10 = 70 is half of
                // 140, and 105 − 10 = 95 is half of 190.
                arrScene[i] = (byte)(bPatch ? 80 : 105);
            }

            IGXFlatFieldCorrection objFFC = Factory.CreateFlatFieldCorrection();
            objFFC.SetFrameCount(1);
            GX_FLAT_FIELD_CORRECTION_PARAMETER stParam = new GX_FLAT_FIELD_CORRECTION_PARAMETER();
            stParam.pBrightBuf = Native(arrBright);
            stParam.pDarkBuf = Native(arrDark);
            stParam.emPixelFormat = GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG8;
            stParam.nImgWid = nWidth;
            stParam.nImgHei = nHeight;
            stParam.nFFCBlockSize = 8;
            stParam.nFFCExpectedGray = 180;
            stParam.arrReserved = new int[64];
            // The size is queried first, so that the coefficient block can be allocated before
            // Calculate fills it.
            int nSize = objFFC.GetCoefficientsSize(ref stParam);
            IntPtr pCoefficients = Native(null, nSize);
            objFFC.Calculate(ref stParam, pCoefficients, ref nSize);

            // (in - dark) * 180 / (bright - dark): the bright image itself comes out at 180, the
            // scene half-way between dark and bright at 90.
            IntPtr pOut = Native(null, arrScene.Length);
            // Bright input traced: (150 − 10) × 180 / 140 = 180 in the patch and (200 − 10) × 180
            // / 190 = 180 outside it.
            objFFC.FlatFieldCorrection(stParam.pBrightBuf, pOut, GX_ACTUAL_BITS.GX_ACTUAL_BITS_8, nWidth, nHeight, pCoefficients, ref nSize);
            Assert.All(Read(pOut, arrScene.Length), b => Assert.Equal(180, b));
            objFFC.FlatFieldCorrection(Native(arrScene), pOut, GX_ACTUAL_BITS.GX_ACTUAL_BITS_8, nWidth, nHeight, pCoefficients, ref nSize);
            // Scene traced: 70 × 180 / 140 = 90 and 95 × 180 / 190 = 90, so the patch no longer
            // shows.
            Assert.All(Read(pOut, arrScene.Length), b => Assert.Equal(90, b));

            // Disposing releases the handle; a later call makes a new one.
            ((IDisposable)objFFC).Dispose();
            // The same size as before shows that the new handle computes as the first one did; the
            // second Dispose releases it.
            Assert.Equal(nSize, objFFC.GetCoefficientsSize(ref stParam));
            ((IDisposable)objFFC).Dispose();
        }
    }
}
