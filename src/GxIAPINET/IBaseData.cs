/*
 * The frame contract that IFrameData derives from: header fields, pixel access, conversion to Raw8
 * or 24-bit colour, processing by an IImageProcessConfig, and chunk-data features.
 */
using System;

namespace GxIAPINET
{
    /// <summary>
    /// What every frame offers, however it was grabbed: its header, its pixels, conversions and
    /// processing.
    /// </summary>
    public abstract class IBaseData
    {
        public IBaseData()
        {
        }

        public abstract GX_FRAME_STATUS_LIST GetStatus();

        public abstract ulong GetPayloadSize();

        public abstract ulong GetWidth();

        public abstract ulong GetHeight();

        public abstract GX_PIXEL_FORMAT_ENTRY GetPixelFormat();

        public abstract ulong GetFrameID();

        public abstract ulong GetTimeStamp();

        /// <summary>
        /// The buffer and conversion methods come in pairs: one returns an IntPtr, the other writes
        /// into a byte array the caller supplies.
        /// </summary>
        public abstract IntPtr GetBuffer();

        public abstract void GetBuffer(byte[] pDstBuffer);

        public abstract IntPtr ConvertToRaw8(GX_VALID_BIT_LIST emValidBits);

        public abstract void ConvertToRaw8(GX_VALID_BIT_LIST emValidBits, byte[] pDstBuffer);

        /// <summary>
        /// Program reads the first three bytes at this pointer as one pixel in B,G,R order.
        /// </summary>
        public abstract IntPtr ConvertToRGB24(GX_VALID_BIT_LIST emValidBits, GX_BAYER_CONVERT_TYPE_LIST emConvertType, bool bFlip);

        public abstract void ConvertToRGB24(GX_VALID_BIT_LIST emValidBits, GX_BAYER_CONVERT_TYPE_LIST emConvertType, bool bFlip, byte[] pDstBuffer);

        public abstract IntPtr ImageProcess(IImageProcessConfig objCfg);

        public abstract IntPtr GetUserParam();

        public abstract IGXFeatureControl GetChunkDataFeatureControl();
    }
}
