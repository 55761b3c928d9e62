/*
 * Improves a frame described by GX_IMAGE_INFO and writes the result into a caller buffer.
 * ImageImprovment chooses a path by pixel format: RGB-family formats, then gray, with every other
 * format treated as Bayer. Gray and Bayer input that is not 8-bit is first converted into a
 * reusable 8-bit scratch buffer through a lazily created converter. The native processing steps
 * run while the config object's mutex is held, and all dispatching runs under this instance's
 * m_objLockerHandle. The LUT and defect-correction methods pass their arguments straight to native
 * routines.
 */
using System;
using System.Runtime.InteropServices;

namespace GxIAPINET
{
    internal class CGXImageProcess : IGXImageProcess
    {
        private object m_objLockerHandle = new object();
        /// <summary>
        /// Replaced by the config object's mutex at the start of each processing path, so it ends
        /// up holding whichever config ran last.
        /// </summary>
        private object m_objLocker = new object();

        /// <summary>
        /// Scratch buffer for 8-bit conversions, allocated with AllocHGlobal and grown by
        /// __CalBufferBit8; it is reused across calls instead of being freed each time.
        /// </summary>
        private IntPtr m_ptrTempBufferbit8 = IntPtr.Zero;
        private IntPtr m_hImgFormatConvert = IntPtr.Zero;
        /// <summary>
        /// Byte capacity of m_ptrTempBufferbit8, which is width times height of the largest image
        /// converted so far.
        /// </summary>
        private int m_bufferBit8Size;
        /// <summary>
        /// Source format of the current call, set by ImageImprovment and read by the helpers,
        /// including __FlipImagebuffer to pick bytes per pixel.
        /// </summary>
        private GX_PIXEL_FORMAT_ENTRY m_emPixelFormatEntry;

        public CGXImageProcess()
        {

        }

        /// <summary>
        /// The caller's length goes in through a uint copy and the native value is copied back only
        /// after a successful status, because a failure throws first.
        /// </summary>
        public override void CalculaLut(int nContrastParam, double dGamma, int nLightness, IntPtr pLut, ref int pnLutLength)
        {
            UInt32 nLength = (UInt32)pnLutLength;
            ErrorHelper.CheckDxErrorCode(DxImageProc.DxCalcCameraLutBuffer(nContrastParam, dGamma, nLightness, pLut, ref nLength), "DxCalcCameraLutBuffer");
            pnLutLength = (int)nLength;
        }

        public override void ReadLutFile(string strLutFilePath, IntPtr pLut, ref int pnLutLength)
        {
            UInt32 nLength = (UInt32)pnLutLength;
            ErrorHelper.CheckDxErrorCode(DxImageProc.DxReadLutFile(strLutFilePath, pLut, ref nLength), "DxReadLutFile");
            pnLutLength = (int)nLength;
        }

        public override void StaticDefectCorrection(IntPtr pInputBuffer, IntPtr pOutputBuffer, GX_STATIC_DEFECT_CORRECTION stGxDefectCorrection, IntPtr pDefectPosBuffer, UInt32 nDefectPosBufferSize)
        {
            // Every pointer must be non-zero and the defect buffer size greater than 0, or an
            // invalid-parameter exception is thrown before any native call.
            __PointerValid(pInputBuffer);
            __PointerValid(pOutputBuffer);
            __PointerValid(pDefectPosBuffer);
            __LengthValid(nDefectPosBufferSize);

            // The caller's structure is copied field by field into the native parameter type.
            STATIC_DEFECT_CORRECTION dxDefectCorrectionParam = new STATIC_DEFECT_CORRECTION();
            dxDefectCorrectionParam.nImgWidth = stGxDefectCorrection.nImgWidth;
            dxDefectCorrectionParam.nImgHeight = stGxDefectCorrection.nImgHeight;
            dxDefectCorrectionParam.nImgOffsetX = stGxDefectCorrection.nImgOffsetX;
            dxDefectCorrectionParam.nImgOffsetY = stGxDefectCorrection.nImgOffsetY;
            dxDefectCorrectionParam.nImgWidthMax = stGxDefectCorrection.nImgWidthMax;
            dxDefectCorrectionParam.emActualBits = stGxDefectCorrection.emActualBits;
            dxDefectCorrectionParam.nBayerType = stGxDefectCorrection.nBayerType;

            ErrorHelper.CheckDxErrorCode(DxImageProc.DxStaticDefectCorrection(pInputBuffer, pOutputBuffer, dxDefectCorrectionParam, pDefectPosBuffer, nDefectPosBufferSize), "DxStaticDefectCorrection");
        }

        public override void ImageImprovment(ref GX_IMAGE_INFO stImgInfo, IntPtr pOutputBuf, IImageProcessConfig objCfg)
        {
            __PointerValid(pOutputBuf);

            // objCfg must be a CImageProcessConfig; the helpers cast it with as, and any other
            // implementation becomes null there.
            if (objCfg == null)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "NULL pointer dereferenced objCfg");
            }

            // The converter is created before dispatch; creating it again inside the helpers finds
            // it already present.
            __CheckHandle();

            // The pixel format, the scratch buffer, the converter and the config lock field are
            // this instance's, so one call at a time uses them.
            lock (m_objLockerHandle)
            {
                m_emPixelFormatEntry = stImgInfo.emSrcFormat;

                // The RGB test comes first, then gray; any format that is neither falls through to
                // Bayer processing.
                if(ImageHelper.GEV_IS_RGB((uint)m_emPixelFormatEntry))
                {
                    __RGBImgProcess(stImgInfo, pOutputBuf, objCfg);
                }
                else if(ImageHelper.GEV_IS_GRAY((uint)m_emPixelFormatEntry))
                {
                    __MonoImgProcess(stImgInfo, pOutputBuf, objCfg);
                } 
                else
                {
                    __BayerImgProcess(stImgInfo, pOutputBuf, objCfg);
                }
            }
        }

        /// <summary>
        /// Builds the image description from the frame's buffer, size and format, then delegates to
        /// the overload above.
        /// </summary>
        public override void ImageImprovment(IBaseData objFrameData, IntPtr pOutputBuf, IImageProcessConfig objCfg)
        {
            GX_IMAGE_INFO stImgInfo = new GX_IMAGE_INFO();
            stImgInfo.pInputBuffer = objFrameData.GetBuffer();
            stImgInfo.nHeight = (uint)objFrameData.GetHeight();
            stImgInfo.nWidth = (uint)objFrameData.GetWidth();
            stImgInfo.emSrcFormat = objFrameData.GetPixelFormat();
            ImageImprovment(ref stImgInfo, pOutputBuf, objCfg);
        }

        /// <summary>
        /// Runs colour improvement with the config's correction parameters and LUTs. RGB8 and BGR8
        /// are improved directly into the output; RGB8 is then converted to BGR8. BGR8 with flip
        /// only has its rows reversed. Any other RGB-family format, and BGR8 without flip, is first
        /// converted to BGR8 in a temporary buffer and improved from there.
        /// </summary>
        private void __RGBImgProcess(GX_IMAGE_INFO stImgInfo, IntPtr pOutputBuf, IImageProcessConfig objCfg)
        {
            int nRet = 0;
            // RGB channel order is used only for RGB8 input; every other path feeds improvement
            // with BGR-ordered data.
            DX_RGB_CHANNEL_ORDER emRGBChannelOrder = DX_RGB_CHANNEL_ORDER.DX_ORDER_RGB;
            CImageProcessConfig processConfig = objCfg as CImageProcessConfig;
            bool bIsRGB8 = ImageHelper.GEV_IS_RGB8((uint)m_emPixelFormatEntry);
            if (bIsRGB8)
            {
                emRGBChannelOrder = DX_RGB_CHANNEL_ORDER.DX_ORDER_RGB;
            }
            else
            {
                emRGBChannelOrder = DX_RGB_CHANNEL_ORDER.DX_ORDER_BGR;
            }
            // The mutex belongs to the config object, so callers sharing one config are serialized
            // while its LUTs and parameters are used.
            m_objLocker = processConfig.GetMutex();
            lock (m_objLocker)
            {
                IntPtr pGammaLut = processConfig.GetGammatLut();
                IntPtr pContrastLut = processConfig.GetContrastLut();
                // The non-short-circuit | evaluates both tests; either LUT pointer being zero
                // throws.
                if (IntPtr.Zero == pGammaLut | IntPtr.Zero == pContrastLut)
                {
                    throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_ERROR, "NULL pointer dereferenced");
                }

                if (ImageHelper.GEV_IS_BGR8((uint)m_emPixelFormatEntry) || ImageHelper.GEV_IS_RGB8((uint)m_emPixelFormatEntry))
                {
                    nRet = DxImageProc.DxImageImprovmentEx( stImgInfo.pInputBuffer, pOutputBuf, stImgInfo.nWidth, stImgInfo.nHeight,
                                                            processConfig.GetColorCorrectionParam(), pContrastLut, pGammaLut, emRGBChannelOrder);
                    ErrorHelper.CheckDxErrorCode(nRet, "DxImageImprovmentEx");
                }

                // After improvement, pOutputBuf holds RGB8 data; it is converted to BGR8 with the
                // optional flip in a temporary buffer and copied back into pOutputBuf.
                if (bIsRGB8)
                {
                    __CheckHandle();

                    int nSrcBufferSize = 0;
                    nRet = DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert, m_emPixelFormatEntry, stImgInfo.nWidth, stImgInfo.nHeight, ref nSrcBufferSize);
                    ErrorHelper.CheckDxErrorCode(nRet, "DxImageFormatConvertGetBufferSizeForConversion");
                    nRet = DxImageProc.DxImageFormatConvertSetOutputPixelFormat(m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8);
                    ErrorHelper.CheckDxErrorCode(nRet, "DxImageFormatConvertSetOutputPixelFormat");
                    nRet = DxImageProc.DxImageFormatConvertSetValidBits(m_hImgFormatConvert, processConfig.GetValidBit());
                    ErrorHelper.CheckDxErrorCode(nRet, "DxImageFormatConvertSetValidBits");

                    int nBGR8BufferSize = 0;
                    nRet = DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8, stImgInfo.nWidth, stImgInfo.nHeight, ref nBGR8BufferSize);
                    ErrorHelper.CheckDxErrorCode(nRet, "DxImageFormatConvertGetBufferSizeForConversion");
                    // The temporary buffer is freed on both the failure branch and the success
                    // path below.
                    IntPtr pBuffer = Marshal.AllocHGlobal(nBGR8BufferSize);

                    nRet = DxImageProc.DxImageFormatConvert(m_hImgFormatConvert, pOutputBuf, nSrcBufferSize, pBuffer, nBGR8BufferSize, m_emPixelFormatEntry, stImgInfo.nWidth, stImgInfo.nHeight, processConfig.IsConvertFlip());
                    // The buffer is freed before the check throws, so a failed conversion does not
                    // leak it.
                    if (nRet != (int)DX_STATUS.DX_OK)
                    {
                        Marshal.FreeHGlobal(pBuffer);
                        ErrorHelper.CheckDxErrorCode(nRet, "DxImageFormatConvertSetValidBits");
                    }

                    UtilsHelper.Memcpy(pBuffer, nBGR8BufferSize, pOutputBuf, nSrcBufferSize);
                    Marshal.FreeHGlobal(pBuffer);
                }
                else if (ImageHelper.GEV_IS_BGR8((uint)m_emPixelFormatEntry) && processConfig.IsConvertFlip())
                {
                    __FlipImagebuffer(stImgInfo, pOutputBuf);
                }
                else
                {
                    
                    // This path converts the original input, not the output, to BGR8; for BGR8
                    // without flip it rewrites the output produced above.
                    __CheckHandle();

                    int nSrcBufferSize = 0;
                    nRet = DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert, m_emPixelFormatEntry, stImgInfo.nWidth, stImgInfo.nHeight, ref nSrcBufferSize);
                    ErrorHelper.CheckDxErrorCode(nRet, "DxImageFormatConvertGetBufferSizeForConversion");
                    nRet = DxImageProc.DxImageFormatConvertSetOutputPixelFormat(m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8);
                    ErrorHelper.CheckDxErrorCode(nRet, "DxImageFormatConvertSetOutputPixelFormat");
                    nRet = DxImageProc.DxImageFormatConvertSetValidBits(m_hImgFormatConvert, processConfig.GetValidBit());
                    ErrorHelper.CheckDxErrorCode(nRet, "DxImageFormatConvertSetValidBits");

                    int nBGR8BufferSize = 0;
                    nRet = DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8, stImgInfo.nWidth, stImgInfo.nHeight, ref nBGR8BufferSize);
                    ErrorHelper.CheckDxErrorCode(nRet, "DxImageFormatConvertGetBufferSizeForConversion");
                    IntPtr pBuffer = Marshal.AllocHGlobal(nBGR8BufferSize);

                    nRet = DxImageProc.DxImageFormatConvert(m_hImgFormatConvert, stImgInfo.pInputBuffer, nSrcBufferSize, pBuffer, nBGR8BufferSize, m_emPixelFormatEntry, stImgInfo.nWidth, stImgInfo.nHeight, processConfig.IsConvertFlip());
                    if (nRet != (int)DX_STATUS.DX_OK)
                    {
                        Marshal.FreeHGlobal(pBuffer);
                        ErrorHelper.CheckDxErrorCode(nRet, "DxImageFormatConvertSetValidBits");
                    }

                    nRet = DxImageProc.DxImageImprovmentEx(pBuffer, pOutputBuf, stImgInfo.nWidth, stImgInfo.nHeight, processConfig.GetColorCorrectionParam(), pContrastLut, pGammaLut, emRGBChannelOrder);
                    // The buffer is freed before the status is checked, so it is released whether
                    // improvement succeeds or fails.
                    Marshal.FreeHGlobal(pBuffer);
                    ErrorHelper.CheckDxErrorCode(nRet, "DxImageImprovmentEx");
                }
            }
        }

        /// <summary>
        /// Processes gray frames. Input that is not 8-bit is converted into the scratch buffer
        /// first. The native mono step then runs under the config's mutex with its mono parameters,
        /// and rows are flipped in place when the config asks for it.
        /// </summary>
        private void __MonoImgProcess(GX_IMAGE_INFO stImgInfo, IntPtr pOutputBuf , IImageProcessConfig objCfg)
        {
            MONO_IMG_PROCESS stMonoParam = new MONO_IMG_PROCESS();

           CImageProcessConfig processConfig = null;
            GX_VALID_BIT_LIST emValidBits = (GX_VALID_BIT_LIST)(-1);

            // The product is unsigned, so this catches only a zero dimension, for example 0 × 480.
            if(stImgInfo.nWidth * stImgInfo.nHeight <= 0)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_ERROR, "Buffer length should not be zero");
            }

            processConfig = objCfg as CImageProcessConfig;
            emValidBits = processConfig.GetValidBit();
            __CheckHandle();
            IntPtr pInputBuf = IntPtr.Zero;
            if (ImageHelper.IsPixelFormat8((int)m_emPixelFormatEntry))
            {
                pInputBuf = stImgInfo.pInputBuffer;
            }
            else
            {
                // The conversion runs outside the config's mutex but inside this instance's
                // m_objLockerHandle, which protects the shared scratch buffer.
                __ConvertToRaw8(stImgInfo, emValidBits);
                pInputBuf = m_ptrTempBufferbit8;

            }

            m_objLocker = processConfig.GetMutex();
            lock (m_objLocker)
            {
                stMonoParam = processConfig.GetMonoImgProcess();

                int nRet = DxImageProc.DxMono8ImgProcess(pInputBuf, pOutputBuf, stImgInfo.nWidth, stImgInfo.nHeight, ref stMonoParam);
                ErrorHelper.CheckDxErrorCode(nRet, "DxMono8ImgProcess");

                // Flipping follows processing because the native mono step has no flip option;
                // gray data uses one byte per row element.
                if (processConfig.IsConvertFlip())
                {
                    __FlipImagebuffer(stImgInfo, pOutputBuf);
                }
            }
        }

        /// <summary>
        /// Processes Bayer frames with colour parameters chosen by the colour filter taken from the
        /// pixel format. Non-8-bit input is converted to 8-bit first. Unlike the mono path, no flip
        /// step is applied here.
        /// </summary>
        private void __BayerImgProcess(GX_IMAGE_INFO stImgInfo, IntPtr pOutputBuf, IImageProcessConfig objCfg)
        {
            COLOR_IMG_PROCESS stColorParam = new COLOR_IMG_PROCESS();
            CImageProcessConfig processConfig = null;
            GX_VALID_BIT_LIST emValidBits = (GX_VALID_BIT_LIST)(-1);

            if (stImgInfo.nWidth * stImgInfo.nHeight <= 0)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_ERROR, "Buffer length should not be zero");
            }

            processConfig = objCfg as CImageProcessConfig;
            emValidBits = processConfig.GetValidBit();
            GX_PIXEL_COLOR_FILTER emColorFilter = ImageHelper.GetPixelColorFilter(m_emPixelFormatEntry);

            // The mutex is fetched here but locked only around reading the parameters and the
            // native raw step.
            m_objLocker = processConfig.GetMutex();
            IntPtr pInputBuf = IntPtr.Zero;
            if (ImageHelper.IsPixelFormat8((int)m_emPixelFormatEntry))
            {
                pInputBuf = stImgInfo.pInputBuffer;
            }
            else
            {
                __ConvertToRaw8(stImgInfo, emValidBits);
                pInputBuf = m_ptrTempBufferbit8;
            }

            lock (m_objLocker)
            {
                stColorParam = processConfig.GetColorImgProcess(emColorFilter);

                int nRet = DxImageProc.DxRaw8ImgProcess(pInputBuf, pOutputBuf, stImgInfo.nWidth, stImgInfo.nHeight, ref stColorParam);
                ErrorHelper.CheckDxErrorCode(nRet, "DxRaw8ImgProcess");
            }
        }

        /// <summary>
        /// Reverses the row order in place: the output is copied into a managed array, each row is
        /// written to its mirrored position in a second array, and the result is copied back. For
        /// example, a 4×3 RGB image has 12-byte rows, so row 0 (bytes 0–11) lands at offset
        /// (3−0−1)×12 = 24.
        /// </summary>
        private void __FlipImagebuffer(GX_IMAGE_INFO stImgInfo, IntPtr pOutputBuf)
        {
            // Bytes per pixel are 3 for any RGB-family format and 1 otherwise.
            uint nPixelSize = (uint)(ImageHelper.GEV_IS_RGB((uint)m_emPixelFormatEntry) ? 3 : 1);
            uint nArraySize = stImgInfo.nWidth * stImgInfo.nHeight * nPixelSize;

            byte[] FlipUcData = new byte[nArraySize];
            byte[] TempUcData = new byte[nArraySize];

            Marshal.Copy(pOutputBuf, TempUcData, 0, (int)nArraySize);

            for (uint i = 0; i < stImgInfo.nHeight; i++)
            {
                Buffer.BlockCopy(TempUcData, (int)(i * stImgInfo.nWidth * nPixelSize), FlipUcData, (int)(((stImgInfo.nHeight) - i - 1) * stImgInfo.nWidth * nPixelSize), (int)(stImgInfo.nWidth * nPixelSize));
            }
            Marshal.Copy(FlipUcData, 0, pOutputBuf, (int)nArraySize);
        }

        private void __ConvertToRaw8(GX_IMAGE_INFO stImgInfo, GX_VALID_BIT_LIST emValidBits)
        {
            // Scratch size is one byte per pixel; for example 640×480 gives 307200 bytes.
            uint nImageSize = stImgInfo.nWidth * stImgInfo.nHeight;
            if (nImageSize <= 0)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_ERROR, "Buffer length should not be zero");
            }

            GX_PIXEL_FORMAT_ENTRY emPixelFormatEight = ImageHelper.GET_CONVERT_DEST_8BIT_PIXEL_FORMAT(stImgInfo.emSrcFormat); ;
            // The scratch buffer must hold width×height bytes before the converter writes into it.
            __CalBufferBit8((int)nImageSize);

            // The converter's output format is set to the 8-bit counterpart of the source format,
            // which changes the shared handle's state for later calls.
            ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetOutputPixelFormat(m_hImgFormatConvert, emPixelFormatEight), "DxImageFormatConvertSetOutputPixelFormat");
            
            int nSrcBufferSize = 0;
            ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert, stImgInfo.emSrcFormat, stImgInfo.nWidth, stImgInfo.nHeight, ref nSrcBufferSize), "DxImageFormatConvertGetBufferSizeForConversion");
            
            int nDstBufferSize = 0;
            // The destination is sized as MONO8, one byte per pixel, which matches the
            // width×height scratch allocation.
            ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO8, stImgInfo.nWidth, stImgInfo.nHeight, ref nDstBufferSize), "DxImageFormatConvertGetBufferSizeForConversion");

            ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetValidBits(m_hImgFormatConvert, emValidBits), "DxImageFormatConvertSetValidBits");


            // No flip is applied here; the mono path flips after processing instead.
            ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvert(m_hImgFormatConvert, stImgInfo.pInputBuffer, nSrcBufferSize, m_ptrTempBufferbit8, nDstBufferSize, stImgInfo.emSrcFormat, stImgInfo.nWidth, stImgInfo.nHeight, false), "DxImageFormatConvert");

        }

        private void __CheckHandle()
        {
            // This is the same lock ImageImprovment holds. C# locks are re-entrant, so calls from
            // inside the helpers do not deadlock.
            lock (m_objLockerHandle)
            {
                if (IntPtr.Zero == m_hImgFormatConvert)
                {
                    ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertCreate(ref m_hImgFormatConvert), "DxImageFormatConvertCreate");
                }
            }
        }

        private void __PointerValid(IntPtr pPoint)
        {
            if (IntPtr.Zero == pPoint)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "NULL pointer dereferenced");
            }
        }

        /// <summary>
        /// A uint size widens to Int64 without change, so only 0 can fail this test.
        /// </summary>
        private void __LengthValid(Int64 i64Length)
        {
            if (0 >= i64Length)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "Length should not be zero");
            }
        }

        /// <summary>
        /// Allocates on first use and reallocates only when a larger image arrives, so the buffer
        /// never shrinks and old contents are not kept. For example, 640×480 allocates 307200
        /// bytes, 320×240 then reuses it, and 1280×1024 frees it and allocates 1310720 bytes.
        /// </summary>
        private void __CalBufferBit8(int imageSize)
        {
            if (m_ptrTempBufferbit8 == IntPtr.Zero)
            {
                m_bufferBit8Size = imageSize;
                m_ptrTempBufferbit8 = Marshal.AllocHGlobal(m_bufferBit8Size);
                return;
            }

            if (m_bufferBit8Size < imageSize)
            {
                m_bufferBit8Size = imageSize;
                Marshal.FreeHGlobal(m_ptrTempBufferbit8);
                m_ptrTempBufferbit8 = Marshal.AllocHGlobal(m_bufferBit8Size);
            }
        }
    }
}
