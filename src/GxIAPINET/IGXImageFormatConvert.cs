/*
 * Declares an abstract pixel-format converter. Setter and getter pairs hold the target format,
 * Bayer interpolation type, alpha value, 3D calibration parameters, Y step and valid bits.
 * GetBufferSizeForConversion and Convert take a source either as a raw pointer with width, height
 * and format, or as an IBaseData object. Every member is abstract, so a derived class supplies all
 * behavior.
 */
using System;

namespace GxIAPINET
{
    public abstract class IGXImageFormatConvert
    {
        public IGXImageFormatConvert()
        {
        }

        public abstract void SetDstFormat(GX_PIXEL_FORMAT_ENTRY emPixelFormat);

        public abstract GX_PIXEL_FORMAT_ENTRY GetDstFormat();

        public abstract void SetInterpolationType(GX_BAYER_CONVERT_TYPE_LIST emInterpolationType);

        public abstract GX_BAYER_CONVERT_TYPE_LIST GetInterpolationType();

        public abstract void SetAlphaValue(ulong ui64AlphaValue);

        public abstract ulong GetAlphaValue();

        public abstract ulong GetBufferSizeForConversion(ulong ui64SrcWidth, ulong ui64SrcHeight, GX_PIXEL_FORMAT_ENTRY emSrcFormat);

        public abstract ulong GetBufferSizeForConversion(IBaseData objSrcImageData);

        /// <summary>
        /// The destination is a caller-supplied pointer whose byte size travels with it, and bFlip
        /// is passed straight to the implementation.
        /// </summary>
        public abstract void Convert(IntPtr pSrcBuffer, ulong ui64SrcWidth, ulong ui64SrcHeight, GX_PIXEL_FORMAT_ENTRY emSrcFormat, IntPtr pDstBuffer, ulong nDstBufferSize, bool bFlip);

        public abstract void Convert(IBaseData objSrcImageData, IntPtr pDstBuffer, ulong nDstBufferSize, bool bFlip);

        public abstract void Set3DCalibParam(IntPtr pCalibParamBuffer, int nBufferSize);

        public abstract IntPtr Get3DCalibParam();

        public abstract void SetYStep(Double dY);

        public abstract Double GetYStep();

        public abstract void SetValidBits(GX_VALID_BIT_LIST emValidBits);

        public abstract GX_VALID_BIT_LIST GetValidBits();
    }
};
