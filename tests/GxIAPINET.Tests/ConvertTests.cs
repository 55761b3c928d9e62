/*
 * Tests the image format converter and the pixel access and conversion methods of grabbed frames
 * by comparing whole output buffers with predictions built in this class. Sample gives the
 * camera's value for a pixel, Plane and Words lay samples out as 8-bit or 16-bit images, Demosaic
 * rebuilds RGB from a Bayer plane, and Expect orders the channels and flips rows. Each test grabs
 * or builds an image, converts it and asserts byte-for-byte equality, so a single wrong byte fails
 * the test.
 */
using System;
using System.Runtime.InteropServices;
using GxIAPINET;
using Xunit;

namespace GxIAPINET.Tests
{
    /// <summary>
    /// The format converter and a frame's pixels and conversions. Expected bytes come from the
    /// stand-ins' rules: the camera's sample(x, y, n) and the converter's valid bits, demosaic,
    /// flip and alpha (stubs/dximageproc/dx_convert.c).
    /// </summary>
    public class ConvertTests : TestBase
    {
        /// <summary>
        /// The converter tests work on 8 x 6 = 48 pixels, and ConvertBuffer always converts at this
        /// size.
        /// </summary>
        private const int W = 8, H = 6;

        [Fact]
        public void FormatConvertConvertsWithItsSettings()
        {
            IGXImageFormatConvert objConvert = Factory.CreateImageFormatConvert();
            objConvert.SetDstFormat(GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_RGBA8);
            objConvert.SetInterpolationType(GX_BAYER_CONVERT_TYPE_LIST.GX_RAW2RGB_BILINEAR);
            objConvert.SetAlphaValue(7);
            objConvert.SetValidBits(GX_VALID_BIT_LIST.GX_BIT_4_11);
            Assert.Equal(GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_RGBA8, objConvert.GetDstFormat());
            Assert.Equal(GX_BAYER_CONVERT_TYPE_LIST.GX_RAW2RGB_BILINEAR, objConvert.GetInterpolationType());
            Assert.Equal(7UL, objConvert.GetAlphaValue());
            Assert.Equal(GX_VALID_BIT_LIST.GX_BIT_4_11, objConvert.GetValidBits());
            // RGBA8 takes four bytes a pixel whatever the source format, so 8 x 6 x 4 = 192 bytes;
            // the 12-bit Bayer source does not change the size.
            ulong nSize = objConvert.GetBufferSizeForConversion(W, H, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB12);
            Assert.Equal((ulong)(W * H * 4), nSize);

            // A 12-bit GB Bayer image in 16-bit words, bits 4..11 kept, demosaiced, flipped.
            byte[] src = Words(W, H, (x, y) => Sample(x, y, 3, 12));
            // This is what the converter should see after keeping bits 4..11: shifting right by 4
            // drops bits 0..3, e.g. the sample 285 at (1, 1) with n = 3 becomes 17.
            byte[] raw = Plane(W, H, (x, y) => Sample(x, y, 3, 12) >> 4);
            byte[] dst = ConvertBuffer(objConvert, src, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB12, (int)nSize, true);
            // GB12 gives the cell string "GBRG" (row 0 is G then B, row 1 is R then G); flip is
            // true on both sides, and alpha 7 fills every fourth byte.
            Assert.Equal(Expect(W, H, (x, y) => Demosaic(raw, W, H, "GBRG", true, x, y), "RGBA", true, 7), dst);

            // The 16-byte block is only passed in and compared as the same pointer coming back;
            // its contents are never read by this test.
            IntPtr pCalib = Marshal.AllocHGlobal(16);
            try
            {
                objConvert.Set3DCalibParam(pCalib, 16);
                Assert.Equal(pCalib, objConvert.Get3DCalibParam());
                objConvert.SetYStep(0.5);
                Assert.Equal(0.5, objConvert.GetYStep());
            }
            finally
            {
                Marshal.FreeHGlobal(pCalib);
            }

            // Dispose releases the native converter; the next call works on a fresh one.
            ((IDisposable)objConvert).Dispose();
            // UNDEFINED instead of RGBA8 shows that none of the earlier settings carried over; the
            // Dispose after it checks that disposing twice raises no exception.
            Assert.Equal(GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_UNDEFINED, objConvert.GetDstFormat());
            ((IDisposable)objConvert).Dispose();
        }

        [Fact]
        public void FormatConvertRefusesWhatItCannotDo()
        {
            IGXImageFormatConvert objConvert = Factory.CreateImageFormatConvert();
            // One 192-byte buffer serves as both source and destination, since every call below is
            // meant to fail.
            IntPtr pBuf = Marshal.AllocHGlobal(W * H * 4);
            try
            {
                // No destination format yet: nothing to size for.
                Fails(GX_STATUS_LIST.GX_STATUS_ERROR, () => objConvert.GetBufferSizeForConversion(W, H, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO8));
                // 256, one past the largest byte value, is refused with OUT_OF_RANGE, while 7 was
                // accepted above.
                Fails(GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, () => objConvert.SetAlphaValue(256));
                // A null source and a destination size of 0 are parameter errors even though no
                // destination format has been set yet.
                Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => objConvert.Convert(IntPtr.Zero, W, H, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO8, pBuf, W * H, false));
                Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => objConvert.Convert(pBuf, W, H, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO8, pBuf, 0, false));
                // A null calibration pointer is a parameter error, while a Y step of 0 gives the
                // general ERROR status instead.
                Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => objConvert.Set3DCalibParam(IntPtr.Zero, 4));
                Fails(GX_STATUS_LIST.GX_STATUS_ERROR, () => objConvert.SetYStep(0));

                // Mono to Bayer, a destination one byte short, bits beyond an 8-bit sample.
                objConvert.SetDstFormat(GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG8);
                Fails(GX_STATUS_LIST.GX_STATUS_ERROR, () => objConvert.Convert(pBuf, W, H, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO8, pBuf, W * H, false));
                objConvert.SetDstFormat(GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8);
                // RGB8 to BGR8 needs 8 x 6 x 3 = 144 bytes, so 143 fails.
                Fails(GX_STATUS_LIST.GX_STATUS_ERROR, () => objConvert.Convert(pBuf, W, H, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_RGB8, pBuf, W * H * 3 - 1, false));
                objConvert.SetValidBits(GX_VALID_BIT_LIST.GX_BIT_2_9);
                // GX_BIT_2_9 needs bits up to 9 of an 8-bit MONO8 sample, so the call fails even
                // with a destination of exactly the BGR8 size.
                Fails(GX_STATUS_LIST.GX_STATUS_ERROR, () => objConvert.Convert(pBuf, W, H, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO8, pBuf, W * H * 3, false));
            }
            finally
            {
                // Both the buffer and the converter are released in finally, so they are freed
                // even when an assertion throws.
                Marshal.FreeHGlobal(pBuf);
                ((IDisposable)objConvert).Dispose();
            }
        }

        [Fact]
        public void FrameGivesItsPixelsAndConversions()
        {
            // Each frame's expected pixels depend on its frame ID n, so the prediction is rebuilt
            // inside the loop for every frame.
            foreach (IBaseData objFrame in Grab(Open(GigESN), "BayerRG8"))
            {
                int w = (int)objFrame.GetWidth(), h = (int)objFrame.GetHeight(), n = (int)objFrame.GetFrameID();
                byte[] raw = Plane(w, h, (x, y) => Sample(x, y, n, 8));
                // For an 8-bit format the pointer form and the copying form of GetBuffer must both
                // give the same w*h bytes, one byte a pixel.
                Assert.Equal(raw, Read(objFrame.GetBuffer(), w * h));
                byte[] copy = new byte[w * h];
                objFrame.GetBuffer(copy);
                Assert.Equal(raw, copy);
                // For an 8-bit source, keeping bits 0..7 changes nothing, so Raw8 equals the raw
                // plane.
                Assert.Equal(raw, Read(objFrame.ConvertToRaw8(GX_VALID_BIT_LIST.GX_BIT_0_7), w * h));
                byte[] rgb24 = new byte[w * h * 3];
                // The array overload fills the caller's w*h*3 array; the expected bytes are in BGR
                // order from neighbour demosaicing with the "RGGB" cell of BayerRG8.
                objFrame.ConvertToRGB24(GX_VALID_BIT_LIST.GX_BIT_0_7, GX_BAYER_CONVERT_TYPE_LIST.GX_RAW2RGB_NEIGHBOUR, false, rgb24);
                Assert.Equal(Expect(w, h, (x, y) => Demosaic(raw, w, h, "RGGB", false, x, y), "BGR", false), rgb24);
            }
        }

        [Fact]
        public void ValidBitsChooseTheBitsKeptOfWordsAndPackedPixels()
        {
            IGXDevice objDevice = Open(UsbSN);
            IGXImageFormatConvert objConvert = Factory.CreateImageFormatConvert();
            objConvert.SetDstFormat(GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO8);
            // The converter is configured once, before the loop, and reused for every frame of
            // both formats.
            objConvert.SetValidBits(GX_VALID_BIT_LIST.GX_BIT_4_11);
            foreach (string strFormat in new[] { "Mono12", "Mono12Packed" })
            {
                foreach (IBaseData objFrame in Grab(objDevice, strFormat))
                {
                    int w = (int)objFrame.GetWidth(), h = (int)objFrame.GetHeight(), n = (int)objFrame.GetFrameID();
                    // Shifting right by 4 keeps bits 4..11 of each 12-bit sample, e.g. 285 becomes
                    // 17.
                    byte[] high = Plane(w, h, (x, y) => Sample(x, y, n, 12) >> 4);
                    // The byte cast in Plane keeps bits 0..7, e.g. 285 becomes 29, which is what
                    // GX_BIT_0_7 must give for both the unpacked and the packed format.
                    Assert.Equal(Plane(w, h, (x, y) => Sample(x, y, n, 12)), Read(objFrame.ConvertToRaw8(GX_VALID_BIT_LIST.GX_BIT_0_7), w * h));
                    Assert.Equal(high, Read(objFrame.ConvertToRaw8(GX_VALID_BIT_LIST.GX_BIT_4_11), w * h));
                    // GX_BIT_5_12 needs bit 12, one past a 12-bit sample: 5 + 8 = 13 > 12, the
                    // same rule as ImageHelper.CheckValidBit.
                    Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => objFrame.ConvertToRaw8(GX_VALID_BIT_LIST.GX_BIT_5_12));

                    // The raw copy is the whole payload, not one byte a pixel.
                    byte[] copy = new byte[objFrame.GetPayloadSize()];
                    // Sizing the copy by GetPayloadSize lets one piece of code serve both formats,
                    // whose byte counts differ for the same w*h.
                    objFrame.GetBuffer(copy);
                    Assert.Equal(Read(objFrame.GetBuffer(), copy.Length), copy);

                    // The converter takes the frame itself too.
                    ulong nSize = objConvert.GetBufferSizeForConversion(objFrame);
                    // A MONO8 destination takes one byte a pixel, so the size is w*h whatever the
                    // source format.
                    Assert.Equal((ulong)(w * h), nSize);
                    IntPtr pDst = Marshal.AllocHGlobal(w * h);
                    // The converter's own valid bits (4..11, set before the loop) decide the
                    // result, so it must equal high and not the low bits.
                    objConvert.Convert(objFrame, pDst, nSize, false);
                    Assert.Equal(high, Read(pDst, w * h));
                    Marshal.FreeHGlobal(pDst);
                }
            }
        }

        [Fact]
        public void ColourFramesGiveRGB24InBGROrderAndNoRaw8()
        {
            IGXDevice objDevice = Open(GigESN);
            // Both formats carry the same values per pixel, R = s, G = s + 85 and B = s + 170 (mod
            // 256), so one prediction serves both source orders, and ConvertToRGB24 must output B,
            // G, R either way; e.g. s = 29 gives 199, 114, 29.
            foreach (string strFormat in new[] { "RGB8", "BGR8" })
            {
                foreach (IBaseData objFrame in Grab(objDevice, strFormat))
                {
                    int w = (int)objFrame.GetWidth(), h = (int)objFrame.GetHeight(), n = (int)objFrame.GetFrameID();
                    foreach (bool bFlip in new[] { false, true })
                    {
                        byte[] bgr = Expect(w, h, (x, y) =>
                        {
                            int s = Sample(x, y, n, 8);
                            return new[] { s, (s + 85) % 256, (s + 170) % 256 };
                        }, "BGR", bFlip);
                        Assert.Equal(bgr, Read(objFrame.ConvertToRGB24(GX_VALID_BIT_LIST.GX_BIT_0_7, GX_BAYER_CONVERT_TYPE_LIST.GX_RAW2RGB_NEIGHBOUR, bFlip), w * h * 3));
                    }
                    // ConvertToRaw8 on a colour frame is refused as an invalid call, not as a
                    // parameter error.
                    Fails(GX_STATUS_LIST.GX_STATUS_INVALID_CALL, () => objFrame.ConvertToRaw8(GX_VALID_BIT_LIST.GX_BIT_0_7));
                }
            }
        }

        [Fact]
        public void RGB24IsKeptForTheSameParametersAndRedoneForOthers()
        {
            foreach (IBaseData objFrame in Grab(Open(GigESN), "BayerRG12"))
            {
                int w = (int)objFrame.GetWidth(), h = (int)objFrame.GetHeight(), n = (int)objFrame.GetFrameID();
                byte[] raw = Plane(w, h, (x, y) => Sample(x, y, n, 12) >> 4);
                IntPtr pRGB24 = objFrame.ConvertToRGB24(GX_VALID_BIT_LIST.GX_BIT_4_11, GX_BAYER_CONVERT_TYPE_LIST.GX_RAW2RGB_NEIGHBOUR, false);
                Assert.Equal(Expect(w, h, (x, y) => Demosaic(raw, w, h, "RGGB", false, x, y), "BGR", false), Read(pRGB24, w * h * 3));
                // A mark in the result survives a second call with the same parameters.
                byte mark = (byte)~Marshal.ReadByte(pRGB24);
                Marshal.WriteByte(pRGB24, mark);
                // The same pointer and the surviving mark show that a second call with identical
                // valid bits, interpolation and flip returned the kept result without converting
                // again.
                Assert.Equal(pRGB24, objFrame.ConvertToRGB24(GX_VALID_BIT_LIST.GX_BIT_4_11, GX_BAYER_CONVERT_TYPE_LIST.GX_RAW2RGB_NEIGHBOUR, false));
                Assert.Equal(mark, Marshal.ReadByte(pRGB24));

                // Changing flip alone forces a new conversion, whose rows come out reversed.
                IntPtr pFlipped = objFrame.ConvertToRGB24(GX_VALID_BIT_LIST.GX_BIT_4_11, GX_BAYER_CONVERT_TYPE_LIST.GX_RAW2RGB_NEIGHBOUR, true);
                Assert.Equal(Expect(w, h, (x, y) => Demosaic(raw, w, h, "RGGB", false, x, y), "BGR", true), Read(pFlipped, w * h * 3));
                // Changing the interpolation alone likewise forces a new conversion, now with
                // bilinear demosaicing.
                IntPtr pBilinear = objFrame.ConvertToRGB24(GX_VALID_BIT_LIST.GX_BIT_4_11, GX_BAYER_CONVERT_TYPE_LIST.GX_RAW2RGB_BILINEAR, false);
                Assert.Equal(Expect(w, h, (x, y) => Demosaic(raw, w, h, "RGGB", true, x, y), "BGR", false), Read(pBilinear, w * h * 3));
            }
        }

        // ---- predictions from the stand-ins' rules ----

        /// <summary>
        /// The camera's sample(x, y, n) at d bits.
        /// </summary>
        private static int Sample(int x, int y, int n, int d)
        {
            // Worked example: x = 1, y = 1, n = 3 gives 67 + 131 + 87 = 285, which stays 285 at d
            // = 12 and becomes 285 mod 256 = 29 at d = 8; the modulus keeps every value within 0
            // to 2^d - 1.
            return (67 * x + 131 * y + 29 * n) % (1 << d);
        }

        private static byte[] Plane(int w, int h, Func<int, int, int> value)
        {
            byte[] b = new byte[w * h];
            for (int i = 0; i < b.Length; i++)
            {
                // Row-major: index i lies at x = i % w, y = i / w, e.g. i = 10 with w = 8 is (2,
                // 1); the byte cast keeps only the low 8 bits.
                b[i] = (byte)value(i % w, i / w);
            }
            return b;
        }

        private static byte[] Words(int w, int h, Func<int, int, int> value)
        {
            byte[] b = new byte[w * h * 2];
            for (int i = 0; i < w * h; i++)
            {
                // Each value takes two bytes in BitConverter's byte order, which is little-endian
                // on the usual platforms.
                BitConverter.GetBytes((ushort)value(i % w, i / w)).CopyTo(b, 2 * i);
            }
            return b;
        }

        private static int Mirror(int v, int n)
        {
            // Reflects an index one step past an edge back inside without repeating the edge
            // pixel: with n = 8, -1 becomes 1 and 8 becomes 6. When n is even, as with 8 and 6,
            // the reflected index keeps its parity and so lands on the same Bayer colour as the
            // missing pixel.
            return v < 0 ? 1 : v >= n ? n - 2 : v;
        }

        /// <summary>
        /// R, G, B of pixel (x, y) of an 8-bit Bayer image whose 2x2 cell is written as e.g.
        /// "RGGB": neighbour takes the cell's samples (G their mean), bilinear the pixel's own
        /// sample and the mean of each other colour among its 8 mirrored neighbours.
        /// </summary>
        private static int[] Demosaic(byte[] raw, int w, int h, string cfa, bool bBilinear, int x, int y)
        {
            int[] sum = new int[3], cnt = new int[3];
            // Neighbour mode walks only the 2x2 cell starting at the even coordinates (x & ~1, y &
            // ~1); bilinear mode walks the full 3x3 around (x, y).
            for (int dy = bBilinear ? -1 : 0; dy <= 1; dy++)
            {
                for (int dx = bBilinear ? -1 : 0; dx <= 1; dx++)
                {
                    int xx = bBilinear ? Mirror(x + dx, w) : (x & ~1) + dx;
                    int yy = bBilinear ? Mirror(y + dy, h) : (y & ~1) + dy;
                    if (bBilinear && dx == 0 && dy == 0)
                    {
                        // The centre is skipped here and set below, so in bilinear mode the
                        // pixel's own colour never comes from averaging.
                        continue;
                    }
                    // The cell letter is chosen by row parity, then column parity: in "RGGB" pixel
                    // (1, 0) is G and (1, 1) is B.
                    int c = "RGB".IndexOf(cfa[(yy & 1) * 2 + (xx & 1)]);
                    sum[c] += raw[yy * w + xx];
                    cnt[c]++;
                }
            }
            if (bBilinear)
            {
                int own = "RGB".IndexOf(cfa[(y & 1) * 2 + (x & 1)]);
                // This overwrites rather than adds, so same-colour neighbours counted in the loop,
                // such as the diagonal G samples around a G pixel, are discarded.
                sum[own] = raw[y * w + x];
                cnt[own] = 1;
            }
            // Integer division floors each mean, e.g. G samples 10 and 13 give 11; no count is 0,
            // because every 2x2 cell and every 3x3 ring around a Bayer pixel contains all three
            // colours.
            return new int[] { sum[0] / cnt[0], sum[1] / cnt[1], sum[2] / cnt[2] };
        }

        /// <summary>
        /// A w x h image of the channels in order ("BGR", "RGBA", ...), rows reversed on flip.
        /// </summary>
        private static byte[] Expect(int w, int h, Func<int, int, int[]> rgbAt, string order, bool bFlip, byte alpha = 255)
        {
            byte[] b = new byte[w * h * order.Length];
            int i = 0;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // With flip, output row y takes source row h - 1 - y, so for h = 6 row 0 shows
                    // source row 5.
                    int[] rgb = rgbAt(x, bFlip ? h - 1 - y : y);
                    foreach (char ch in order)
                    {
                        // Channels are picked from the R, G, B triple by letter, and 'A' writes
                        // the alpha argument: "BGR" of {10, 20, 30} gives 30, 20, 10.
                        b[i++] = ch == 'A' ? alpha : (byte)rgb["RGB".IndexOf(ch)];
                    }
                }
            }
            return b;
        }

        private static byte[] ConvertBuffer(IGXImageFormatConvert objConvert, byte[] src, GX_PIXEL_FORMAT_ENTRY emFormat, int nDstSize, bool bFlip)
        {
            // Both unmanaged blocks are freed in finally even if Convert throws, and the image is
            // always converted as W by H regardless of src.Length.
            IntPtr pSrc = Marshal.AllocHGlobal(src.Length), pDst = Marshal.AllocHGlobal(nDstSize);
            try
            {
                Marshal.Copy(src, 0, pSrc, src.Length);
                objConvert.Convert(pSrc, W, H, emFormat, pDst, (ulong)nDstSize, bFlip);
                // The result is read back before the finally frees pDst, so the returned array
                // does not depend on freed memory.
                return Read(pDst, nDstSize);
            }
            finally
            {
                Marshal.FreeHGlobal(pSrc);
                Marshal.FreeHGlobal(pDst);
            }
        }
    }
}
