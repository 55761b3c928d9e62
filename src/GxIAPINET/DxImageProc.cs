/*
 * Declares the native entry points of the image-processing library, with no logic of its own. The
 * format converter works on a handle. DxImageFormatConvertCreate writes it, and the Set calls
 * configure it. DxImageFormatConvertGetBufferSizeForConversion sizes an output buffer,
 * DxImageFormatConvert runs the conversion, and DxImageFormatConvertDestroy releases the handle.
 * The flat-field calls use a handle of their own, while the Raw, table, colour-correction and
 * defect functions take only buffers and parameters the caller passes in.
 */
using System;
using System.Runtime.InteropServices;

namespace GxIAPINET
{
    /// <summary>
    /// Calls into the image-processing library (libDxImageProc). Every function returns a
    /// DX_STATUS code, 0 on success.
    /// </summary>
    internal static class DxImageProc
    {
        /// <summary>
        /// A bare library name: the .NET runtime adds the platform's prefix and extension when
        /// probing, which is how "DxImageProc" reaches libDxImageProc.
        /// </summary>
        private const string DLL = "DxImageProc";

        /// <summary>
        /// The new handle comes back through the ref argument; it is the first argument of every
        /// other DxImageFormatConvert call.
        /// </summary>
        [DllImport(DLL)] public static extern int DxImageFormatConvertCreate(ref IntPtr phConvert);
        [DllImport(DLL)] public static extern int DxImageFormatConvertDestroy(IntPtr hConvert);
        [DllImport(DLL)] public static extern int DxImageFormatConvertSetOutputPixelFormat(IntPtr hConvert, GX_PIXEL_FORMAT_ENTRY emPixelFormat);
        [DllImport(DLL)] public static extern int DxImageFormatConvertGetOutputPixelFormat(IntPtr hConvert, ref GX_PIXEL_FORMAT_ENTRY pemPixelFormat);
        [DllImport(DLL)] public static extern int DxImageFormatConvertSetInterpolationType(IntPtr hConvert, GX_BAYER_CONVERT_TYPE_LIST emInterpolationType);
        [DllImport(DLL)] public static extern int DxImageFormatConvertSetAlphaValue(IntPtr hConvert, byte ui8AlphaValue);
        [DllImport(DLL)] public static extern int DxImageFormatConvertSetValidBits(IntPtr hConvert, GX_VALID_BIT_LIST emValidBits);
        [DllImport(DLL)] public static extern int DxImageFormatConvertSet3DCalibParam(IntPtr hConvert, IntPtr pCalibParam, int nBufferSize);
        [DllImport(DLL)] public static extern int DxImageFormatConvertSetYStep(IntPtr hConvert, double dYStep);
        /// <summary>
        /// The size comes back in pnBufferSize for the given pixel format, width and height, so the
        /// caller can allocate the buffer it then hands to DxImageFormatConvert.
        /// </summary>
        [DllImport(DLL)] public static extern int DxImageFormatConvertGetBufferSizeForConversion(IntPtr hConvert, GX_PIXEL_FORMAT_ENTRY emPixelFormat, uint nWidth, uint nHeight, ref int pnBufferSize);
        /// <summary>
        /// bFlip, like every bool parameter here without a MarshalAs attribute, crosses as a 4-byte
        /// Win32 BOOL, the P/Invoke default.
        /// </summary>
        [DllImport(DLL)] public static extern int DxImageFormatConvert(IntPtr hConvert, IntPtr pInputBuffer, int nInputBufferSize, IntPtr pOutputBuffer, int nOutputBufferSize, GX_PIXEL_FORMAT_ENTRY emInputFormat, uint nWidth, uint nHeight, bool bFlip);
        [DllImport(DLL)] public static extern int DxRaw16toRaw8(IntPtr pInputBuffer, IntPtr pOutputBuffer, uint nWidth, uint nHeight, GX_VALID_BIT_LIST emValidBits);
        /// <summary>
        /// Unlike the converter handle, this call takes the interpolation and the Bayer layout as
        /// arguments on every call.
        /// </summary>
        [DllImport(DLL)] public static extern int DxRaw8toRGB24(IntPtr pInputBuffer, IntPtr pOutputBuffer, uint nWidth, uint nHeight, GX_BAYER_CONVERT_TYPE_LIST emConvertType, GX_PIXEL_COLOR_FILTER emBayerType, bool bFlip);

        /// <summary>
        /// Gamma and contrast tables of 256 bytes each. With a null pLut only the length is
        /// reported.
        /// </summary>
        [DllImport(DLL)] public static extern int DxGetGammatLut(double dGammaParam, IntPtr pGammaLut, ref int pnLutLength);
        [DllImport(DLL)] public static extern int DxGetContrastLut(int nContrastParam, IntPtr pContrastLut, ref int pnLutLength);
        [DllImport(DLL)] public static extern int DxCalcCameraLutBuffer(int nContrastParam, double dGamma, int nLightness, IntPtr pLut, ref uint pnLutLength);
        [DllImport(DLL)] public static extern int DxReadLutFile(string pszLutFilePath, IntPtr pLut, ref uint pnLutLength);
        /// <summary>
        /// Colour-correction array (3x3 Int16) from the camera's ColorCorrectionParam, or from a
        /// user matrix, each with a saturation.
        /// </summary>
        [DllImport(DLL)] public static extern int DxCalcCCParam(long nColorCorrectionParam, short nSaturation, IntPtr parrCC, byte nLength);
        [DllImport(DLL)] public static extern int DxCalcUserSetCCParam(ref COLOR_TRANSFORM_FACTOR pstColorTransformFactor, short nSaturation, IntPtr parrCC, byte nLength);
        [DllImport(DLL)] public static extern int DxRaw8ImgProcess(IntPtr pRaw8Buf, IntPtr pRgb24Buf, uint nWidth, uint nHeight, ref COLOR_IMG_PROCESS pstClrImgProcess);
        [DllImport(DLL)] public static extern int DxMono8ImgProcess(IntPtr pRaw8Buf, IntPtr pMono8Buf, uint nWidth, uint nHeight, ref MONO_IMG_PROCESS pstMonoImgProcess);
        /// <summary>
        /// The contrast and gamma tables are passed as pointers, so buffers filled by
        /// DxGetContrastLut and DxGetGammatLut can be handed straight in.
        /// </summary>
        [DllImport(DLL)] public static extern int DxImageImprovmentEx(IntPtr pInputBuffer, IntPtr pOutputBuffer, uint nWidth, uint nHeight, long nColorCorrectionParam, IntPtr pContrastLut, IntPtr pGammaLut, DX_RGB_CHANNEL_ORDER emChannelOrder);
        /// <summary>
        /// STATIC_DEFECT_CORRECTION is passed by value here, not by ref like the processing
        /// structures above.
        /// </summary>
        [DllImport(DLL)] public static extern int DxStaticDefectCorrection(IntPtr pInputBuffer, IntPtr pOutputBuffer, STATIC_DEFECT_CORRECTION stDefectCorrection, IntPtr pDefectPosBuffer, uint nDefectPosBufferSize);

        /// <summary>
        /// The handle written here is what DxFFCSetFrameCount, DxFFCGetCoefficientsSize and
        /// DxFFCCalculate take. DxFlatFieldCorrection needs no handle, only the coefficient buffer
        /// and its size.
        /// </summary>
        [DllImport(DLL)] public static extern int DxFFCCreate(ref IntPtr phFFC);
        [DllImport(DLL)] public static extern int DxFFCDestroy(IntPtr hFFC);
        [DllImport(DLL)] public static extern int DxFFCSetFrameCount(IntPtr hFFC, ushort nFrameCount);
        [DllImport(DLL)] public static extern int DxFFCGetCoefficientsSize(IntPtr hFFC, ref GX_FLAT_FIELD_CORRECTION_PARAMETER pstFFCParam, ref int pnCoefficientsSize);
        [DllImport(DLL)] public static extern int DxFFCCalculate(IntPtr hFFC, ref GX_FLAT_FIELD_CORRECTION_PARAMETER pstFFCParam, IntPtr pCoefficients, ref int pnCoefficientsSize);
        [DllImport(DLL)] public static extern int DxFlatFieldCorrection(IntPtr pInputBuffer, IntPtr pOutputBuffer, GX_ACTUAL_BITS emActualBits, uint nWidth, uint nHeight, IntPtr pCoefficients, ref int pnCoefficientsSize);
    }
}
