using System;

namespace GxIAPINET
{
    /// <summary>
    /// Pixel-format predicates. A PFNC code keeps mono (0x01) or colour (0x02) in bits 24-31 and
    /// the bits per pixel in bits 16-23; Bayer formats count as mono there.
    /// </summary>
    internal class ImageHelper
    {
        private const UInt32 PIXEL_COLOR = 0x02000000;

        private static UInt32 __BitsPerPixel(UInt32 nPixelFormat)
        {
            return (nPixelFormat >> 16) & 0xFF;
        }

        /// <summary>
        /// Every colour format: RGB and BGR with or without alpha, and YUV.
        /// </summary>
        public static bool GEV_IS_RGB(UInt32 nPixelFormat)
        {
            return (nPixelFormat & 0xFF000000) == PIXEL_COLOR;
        }

        public static bool GEV_IS_RGB8(UInt32 nPixelFormat)
        {
            return nPixelFormat == (UInt32)GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_RGB8;
        }

        public static bool GEV_IS_BGR8(UInt32 nPixelFormat)
        {
            return nPixelFormat == (UInt32)GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8;
        }

        public static bool GEV_IS_YUV(UInt32 nPixelFormat)
        {
            return nPixelFormat == (UInt32)GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_YUV422_8;
        }

        /// <summary>
        /// Mono formats, Bayer ones excluded.
        /// </summary>
        public static bool GEV_IS_GRAY(UInt32 nPixelFormat)
        {
            return !GEV_IS_RGB(nPixelFormat) && nPixelFormat != 0
                && GetPixelColorFilter((GX_PIXEL_FORMAT_ENTRY)nPixelFormat) == GX_PIXEL_COLOR_FILTER.NONE;
        }

        /// <summary>
        /// Packed formats hold a pixel in a number of bits that is not a whole number of bytes.
        /// </summary>
        public static bool GX_PIXEL_IS_PACKED(UInt32 nPixelFormat)
        {
            return __BitsPerPixel(nPixelFormat) % 8 != 0;
        }

        /// <summary>
        /// One byte per pixel: 8-bit mono and 8-bit Bayer.
        /// </summary>
        public static bool IsPixelFormat8(int nPixelFormat)
        {
            return __BitsPerPixel((UInt32)nPixelFormat) == 8;
        }

        public static GX_PIXEL_COLOR_FILTER GetPixelColorFilter(GX_PIXEL_FORMAT_ENTRY emPixelFormat)
        {
            switch (emPixelFormat)
            {
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR8:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR10:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR12:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR12_PACKED:
                    return GX_PIXEL_COLOR_FILTER.BAYERGR;
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG8:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG10:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG12:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG12_PACKED:
                    return GX_PIXEL_COLOR_FILTER.BAYERRG;
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB8:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB10:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB12:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB12_PACKED:
                    return GX_PIXEL_COLOR_FILTER.BAYERGB;
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG8:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG10:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG12:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG12_PACKED:
                    return GX_PIXEL_COLOR_FILTER.BAYERBG;
                default:
                    return GX_PIXEL_COLOR_FILTER.NONE;
            }
        }

        /// <summary>
        /// The 8-bit format of the same kind: MONO8 for mono, the 8-bit Bayer format of the same
        /// colour filter for Bayer, RGB8 for colour.
        /// </summary>
        public static GX_PIXEL_FORMAT_ENTRY GET_CONVERT_DEST_8BIT_PIXEL_FORMAT(GX_PIXEL_FORMAT_ENTRY emPixelFormat)
        {
            switch (GetPixelColorFilter(emPixelFormat))
            {
                case GX_PIXEL_COLOR_FILTER.BAYERGR:
                    return GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR8;
                case GX_PIXEL_COLOR_FILTER.BAYERRG:
                    return GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG8;
                case GX_PIXEL_COLOR_FILTER.BAYERGB:
                    return GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB8;
                case GX_PIXEL_COLOR_FILTER.BAYERBG:
                    return GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG8;
            }
            return GEV_IS_RGB((UInt32)emPixelFormat) ? GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_RGB8 : GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO8;
        }

        /// <summary>
        /// Significant bits of one sample (of one channel for colour formats).
        /// </summary>
        private static int __ActualBits(GX_PIXEL_FORMAT_ENTRY emPixelFormat)
        {
            switch (emPixelFormat)
            {
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO10:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO10_PACKED:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR10:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG10:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB10:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG10:
                    return 10;
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO12:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO12_PACKED:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR12:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG12:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB12:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG12:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR12_PACKED:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG12_PACKED:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB12_PACKED:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG12_PACKED:
                    return 12;
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO16:
                    return 16;
                default:
                    return 8;
            }
        }

        /// <summary>
        /// Throws INVALID_PARAMETER unless the 8 kept bits lie within the format's sample, e.g. a
        /// 12-bit format takes GX_BIT_0_7 to GX_BIT_4_11 and an 8-bit one only GX_BIT_0_7.
        /// </summary>
        public static void CheckValidBit(GX_PIXEL_FORMAT_ENTRY emPixelFormat, GX_VALID_BIT_LIST emValidBits)
        {
            if ((int)emValidBits < 0 || (int)emValidBits + 8 > __ActualBits(emPixelFormat))
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER,
                    String.Format("Valid bits {0} do not fit pixel format {1}", emValidBits, emPixelFormat));
            }
        }
    }
}
