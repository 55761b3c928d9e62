/*
 * Wraps a lazily created native image format converter and keeps its own cache of the settings
 * pushed to it. Setters send a value to the converter and store it in a field only after the
 * native call succeeds. Most getters return that cache without touching native code; GetDstFormat
 * instead queries the converter and refreshes the cache. GetBufferSizeForConversion and Convert
 * both work through the same handle. Dispose destroys the handle and a later call recreates it,
 * while the cached fields keep their last values.
 */
using System;

namespace GxIAPINET
{
    internal partial class CGXImageFormatConvert : IGXImageFormatConvert, IDisposable
    {
        /// <summary>
        /// m_objLockerHandle guards only the lazy creation of the handle. m_objLockerInterface makes
        /// converter calls one at a time.
        /// </summary>
        private object                  m_objLockerHandle = new object();
        private object                  m_objLockerInterface = new object();
        /// <summary>
        /// Cached output format, UNDEFINED until SetDstFormat or GetDstFormat runs;
        /// GetBufferSizeForConversion sizes its result in this format.
        /// </summary>
        private GX_PIXEL_FORMAT_ENTRY   m_emImgPixelFormatDes;
        private IntPtr                  m_hImgFormatConvert = IntPtr.Zero;
        /// <summary>
        /// Holds only the caller's pointer from Set3DCalibParam; the buffer itself stays owned by
        /// the caller.
        /// </summary>
        private IntPtr                  m_pCalibParamBuffer = IntPtr.Zero;
        private GX_BAYER_CONVERT_TYPE_LIST m_emBayerConvertType;
        private GX_VALID_BIT_LIST       m_emValidBit;
        private double                  m_dY;
        /// <summary>
        /// Starts at 255; SetAlphaValue keeps it within 0..255 so it fits the byte sent to the
        /// converter.
        /// </summary>
        private UInt64                  m_nAlphaValue = 255;

        /// <summary>
        /// The constructor only seeds the cached fields; nothing reaches the converter until a
        /// setter runs.
        /// </summary>
        public CGXImageFormatConvert()
        {
            m_emImgPixelFormatDes = GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_UNDEFINED;
            m_emBayerConvertType = GX_BAYER_CONVERT_TYPE_LIST.GX_RAW2RGB_NEIGHBOUR;
            m_emValidBit = GX_VALID_BIT_LIST.GX_BIT_0_7;
        }

        ~CGXImageFormatConvert()
        {
            Dispose();
        }

        public override void SetDstFormat(GX_PIXEL_FORMAT_ENTRY emPixelFormat)
        {
            __CheckHandle();
            lock (m_objLockerInterface)
            {
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetOutputPixelFormat(m_hImgFormatConvert, emPixelFormat), "DxImageFormatConvertSetOutputPixelFormat");
                // The cache is written after the check, so a failed native call leaves the
                // previous cached format in place.
                m_emImgPixelFormatDes = emPixelFormat;
            }
        }

        public override GX_PIXEL_FORMAT_ENTRY GetDstFormat()
        {
            __CheckHandle();
            GX_PIXEL_FORMAT_ENTRY emPixelFormat = GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_UNDEFINED;
            lock (m_objLockerInterface)
            {
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetOutputPixelFormat(m_hImgFormatConvert, ref emPixelFormat), "DxImageFormatConvertGetOutputPixelFormat");
                // Reading from the converter overwrites the cache, so a later size query uses the
                // converter's real output format.
                m_emImgPixelFormatDes = emPixelFormat;
            }
            return emPixelFormat;
        }

        public override void SetInterpolationType(GX_BAYER_CONVERT_TYPE_LIST emInterpolationType)
        {
            __CheckHandle();
            lock (m_objLockerInterface)
            {
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetInterpolationType(m_hImgFormatConvert, emInterpolationType), "DxImageFormatConvertSetInterpolationType");
                m_emBayerConvertType = emInterpolationType;
            }
        }

        /// <summary>
        /// Returns the last value accepted by SetInterpolationType, or the constructor default,
        /// without asking the converter.
        /// </summary>
        public override GX_BAYER_CONVERT_TYPE_LIST GetInterpolationType()
        {
            return m_emBayerConvertType;
        }

        public override void SetAlphaValue(UInt64 ui64AlphaValue)
        {
            __CheckHandle();
            // For an unsigned value only the upper bound can fail: 256 throws, while 255 passes
            // and narrows to byte without loss.
            if (ui64AlphaValue < 0 || ui64AlphaValue > 255)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, "ui64AlphaValue out of range");
            }
            lock (m_objLockerInterface)
            {
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetAlphaValue(m_hImgFormatConvert, (byte)ui64AlphaValue), "DxImageFormatConvertSetAlphaValue");
                m_nAlphaValue = ui64AlphaValue;
            }
        }

        public override UInt64 GetAlphaValue()
        {
            return m_nAlphaValue;
        }

        /// <summary>
        /// A null frame throws here; otherwise its width, height and format feed the overload
        /// below.
        /// </summary>
        public override UInt64 GetBufferSizeForConversion(IBaseData objSrcImageData)
        {
            if (objSrcImageData == null)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "NULL pointer dereferenced");
            }

            return GetBufferSizeForConversion(objSrcImageData.GetWidth(), objSrcImageData.GetHeight(), objSrcImageData.GetPixelFormat());
        }

        /// <summary>
        /// The result is the size for the cached destination format at this width and height;
        /// emSrcFormat takes no part in the calculation.
        /// </summary>
        public override UInt64 GetBufferSizeForConversion(UInt64 ui64SrcWidth, UInt64 ui64SrcHeight, GX_PIXEL_FORMAT_ENTRY emSrcFormat)
        {
            __CheckHandle();

            int nDstBufferSize = 0;
            lock (m_objLockerInterface)
            {
                // Width and height are narrowed to uint for the native call.
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert, m_emImgPixelFormatDes, (uint)ui64SrcWidth, (uint)ui64SrcHeight, ref nDstBufferSize), "DxImageFormatConvertGetBufferSizeForConversion");
            }

            return (UInt64)nDstBufferSize;
        }

        public override void Convert(IBaseData objSrcImageData, IntPtr pDstBuffer, UInt64 nDstBufferSize, bool bFlip)
        {
            if (objSrcImageData == null)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "Invalid Parameter");
            }

            Convert(objSrcImageData.GetBuffer(), objSrcImageData.GetWidth(), objSrcImageData.GetHeight(), objSrcImageData.GetPixelFormat(), pDstBuffer, nDstBufferSize, bFlip);
        }

        public override void Convert(IntPtr pSrcBuffer, UInt64 ui64SrcWidth, UInt64 ui64SrcHeight, GX_PIXEL_FORMAT_ENTRY emSrcFormat, IntPtr pDstBuffer, UInt64 nDstBufferSize, bool bFlip)
        {
            __CheckHandle();

            // Any zero pointer, zero dimension or zero destination size throws before native code
            // runs; the handle has already been created by this point.
            if (pSrcBuffer == IntPtr.Zero || ui64SrcWidth == 0 ||  ui64SrcHeight == 0 || pDstBuffer == IntPtr.Zero || nDstBufferSize == 0)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "Invalid Parameter");
            }

            int nSrcBufferSize = 0;
            lock (m_objLockerInterface)
            {
                // The source byte count is derived from the source format and dimensions rather
                // than taken from the caller, and the destination size is narrowed to int.
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert, emSrcFormat, (uint)ui64SrcWidth, (uint)ui64SrcHeight, ref nSrcBufferSize), "DxImageFormatConvertGetBufferSizeForConversion");
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvert(m_hImgFormatConvert, pSrcBuffer, nSrcBufferSize, pDstBuffer, (int)nDstBufferSize, emSrcFormat, (uint)ui64SrcWidth, (uint)ui64SrcHeight, bFlip), "DxImageFormatConvert");
            }
        }

        public override void Set3DCalibParam(IntPtr pCalibParamBuffer, int nBufferSize)
        {
            __CheckHandle();

            // Only a negative size is rejected; a size of 0 with a non-zero pointer reaches the
            // native call.
            if (pCalibParamBuffer == IntPtr.Zero || nBufferSize < 0)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "DX_PARAMETER_OUT_OF_BOUND");
            }

            // This native call, like the one in SetYStep, is made outside m_objLockerInterface.
            ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSet3DCalibParam(m_hImgFormatConvert, pCalibParamBuffer, nBufferSize), "DxImageFormatConvertSet3DCalibParam");
            // The pointer is recorded only after the native call accepts it.
            m_pCalibParamBuffer = pCalibParamBuffer;
        }

        public override IntPtr Get3DCalibParam()
        {
            return m_pCalibParamBuffer;
        }

        public override void SetYStep(double dY)
        {
            __CheckHandle();
            // Like Set3DCalibParam, this call runs without m_objLockerInterface; the step is
            // cached only on success.
            ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetYStep(m_hImgFormatConvert, dY), "DxImageFormatConvertSetYStep");
            m_dY = dY;
        }

        public override double GetYStep()
        {
            return m_dY;
        }

        public override void SetValidBits(GX_VALID_BIT_LIST emValidBits)
        {
            __CheckHandle();
            lock (m_objLockerInterface)
            {
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetValidBits(m_hImgFormatConvert, emValidBits), "DxImageFormatConvertSetValidBits");
                // Cached after success; GetValidBits returns this value, not a native read.
                m_emValidBit = emValidBits;
            }
        }

        public override GX_VALID_BIT_LIST GetValidBits()
        {
            return m_emValidBit;
        }

        /// <summary>
        /// Destroys the native converter once; a later call creates a new one.
        /// </summary>
        public void Dispose()
        {
            // Destroying under m_objLockerHandle keeps a concurrent __CheckHandle from seeing a
            // half-reset handle.
            lock (m_objLockerHandle)
            {
                if (IntPtr.Zero != m_hImgFormatConvert)
                {
                    DxImageProc.DxImageFormatConvertDestroy(m_hImgFormatConvert);
                    m_hImgFormatConvert = IntPtr.Zero;
                }
            }
            GC.SuppressFinalize(this);
        }

        private void __CheckHandle()
        {
            // The zero test and the create happen under one lock, so concurrent first calls
            // produce a single handle.
            lock (m_objLockerHandle)
            {
                if (IntPtr.Zero == m_hImgFormatConvert)
                {
                    ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertCreate(ref m_hImgFormatConvert), "DxImageFormatConvertCreate");
                }
            }
        }
    }
}
