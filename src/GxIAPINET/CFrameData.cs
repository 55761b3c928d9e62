/*
 * Wraps one captured camera frame: it stores the frame's descriptor and pixel pointer, answers
 * size, format, ID and timestamp queries, and converts the pixels on request to 8-bit mono, 24-bit
 * colour or an enhanced image. A frame arrives through SetStFrameData or SetDQBufFrameData. Both
 * set the three update flags, so the next conversion of each kind runs. While a flag stays clear,
 * a call whose settings match the last one returns the buffer already filled. Results land in
 * unmanaged work buffers that this object owns, and the returned pointers point into them, so
 * their contents change on the next conversion. One converter handle, made in the constructor, is
 * set to an output format and valid bits before each use. Conversions run under m_objLocker, while
 * the plain getters read the descriptor without it.
 */
using System;
using System.Runtime.InteropServices;

namespace GxIAPINET
{
    using GX_DEV_HANDLE = IntPtr;
    using hImgProcess = IntPtr;
    internal partial class CFrameData : IFrameData
    {
        /// <summary>
        /// Minus one, cast to the enum types, is the starting value of the remembered Raw8 and
        /// RGB24 settings and of the local valid-bit variables. The cache checks compare a caller's
        /// settings against it until a conversion stores real ones.
        /// </summary>
        private const int GX_VALID_BIT_LIST_INIT = (-1);
        /// <summary>
        /// The unmanaged work buffers below are allocated on first use, sized from that frame, and
        /// reused until Destroy frees them.
        /// </summary>
        private IntPtr m_pConvertRGB24 = IntPtr.Zero;
        /// <summary>
        /// Scratch stage that holds an 8-bit copy of a high-bit-depth frame on its way to RGB24 or
        /// to colour or mono processing. It is never handed to a caller.
        /// </summary>
        private IntPtr m_pConvertBit8Temp = IntPtr.Zero;
        /// <summary>
        /// The buffer that ConvertToRaw8 returns: one byte per pixel, width*height bytes.
        /// </summary>
        private IntPtr m_pConvertBit8 = IntPtr.Zero;
        /// <summary>
        /// Output of ImageProcess. The colour and RGB paths allocate it as width*height*3 bytes,
        /// and the mono path as width*height.
        /// </summary>
        private IntPtr m_pProcessRGB24 = IntPtr.Zero;
        /// <summary>
        /// Colour correction data filled by CImageProcessConfig.CalcCCParam and handed to the Bayer
        /// processing call.
        /// </summary>
        private IntPtr m_parrCC = IntPtr.Zero;
        /// <summary>
        /// Lookup table built by CImageProcessConfig.CalcLut from contrast, gamma and lightness.
        /// m_nLutLength holds its length, and Destroy resets that length to 0.
        /// </summary>
        private IntPtr m_pProLut = IntPtr.Zero;
        /// <summary>
        /// Descriptor of the current frame. Every getter and conversion reads the width, height,
        /// format, payload size and pixel pointer from here.
        /// </summary>
        private GX_FRAME_CALLBACK_PARAM m_pFrameData;
        private ushort m_nLutLength;
        /// <summary>
        /// Raised by each new frame and by Destroy. While it is true, the next ConvertToRaw8
        /// converts whatever its settings are, then clears it.
        /// </summary>
        private bool m_bIsUpdateToRaw8;
        /// <summary>
        /// RGB24 counterpart of m_bIsUpdateToRaw8.
        /// </summary>
        private bool m_bIsUpdateToRGB24;
        /// <summary>
        /// Flip setting of the last RGB24 conversion. Together with m_emValidBits24 and
        /// m_emConvertType24 it decides whether the stored RGB24 result can be reused.
        /// </summary>
        private bool m_bFlip24;
        /// <summary>
        /// Copy of the settings used by the last mono or colour processing. It stays null until
        /// __IsCfgParamSame clones the first configuration it sees; after that the process methods
        /// overwrite its values.
        /// </summary>
        private CImageProcessConfig m_imageProcessConfig;
        /// <summary>
        /// Raised by each new frame and by Destroy. It forces the next mono or colour ImageProcess
        /// to run even when its settings match.
        /// </summary>
        private bool m_bIsUpdateImgProcess;
        /// <summary>
        /// Lock taken by the conversions, Destroy and ImageProcess around all work buffers, flags
        /// and remembered settings.
        /// </summary>
        private object m_objLocker = new object();
        /// <summary>
        /// Converter handle created once in the constructor. Every user sets the output format and
        /// valid bits before converting, since the previous user may have left it set for another
        /// target.
        /// </summary>
        private hImgProcess m_hImgFormatConvert = IntPtr.Zero;
        /// <summary>
        /// Valid bits of the last Raw8 conversion.
        /// </summary>
        private GX_VALID_BIT_LIST m_emValidBits8 = (GX_VALID_BIT_LIST)(GX_VALID_BIT_LIST_INIT);
        private GX_VALID_BIT_LIST m_emValidBits24 = (GX_VALID_BIT_LIST)(GX_VALID_BIT_LIST_INIT);
        private GX_BAYER_CONVERT_TYPE_LIST m_emConvertType24 = (GX_BAYER_CONVERT_TYPE_LIST)(GX_VALID_BIT_LIST_INIT);
        /// <summary>
        /// Only SetDQBufFrameData fills the fields from here to m_nOffsetY. GetFrameBuffer returns
        /// m_pFrameBuffer.
        /// </summary>
        private IntPtr m_pFrameBuffer = IntPtr.Zero;
        private ulong m_nBufId;
        private uint m_nOffsetX;
        private uint m_nOffsetY;
        private CGXFeatureControl m_chunkDataFeatureCtl;//Feature Control Chunk Data

        //<summary>
        //构造函数,实现CFrameData的初始化;
        //</summary>
        public CFrameData()
        {
            // Creates the format converter used by the packed, RGB8 and YUV paths. The returned
            // status goes to ErrorHelper.CheckDxErrorCode together with the call's name.
            ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertCreate(ref m_hImgFormatConvert), "DxImageFormatConvertCreate");
        }

        /// <summary>
        /// Takes a frame from the capture callback. The struct is copied whole, so its chunk handle
        /// comes along too.
        /// </summary>
        public void SetStFrameData(GX_FRAME_CALLBACK_PARAM pFrameData)
        {
            m_pFrameData = pFrameData;

            //如果设置了新的buffer,需要把标志位置为true;
            m_bIsUpdateToRaw8 = true;
            m_bIsUpdateToRGB24 = true;
            m_bIsUpdateImgProcess = true;
            // Drops the feature control built for the previous frame, so
            // GetChunkDataFeatureControl builds one for this frame's chunk handle.
            m_chunkDataFeatureCtl = null;
        }

        /// <summary>
        /// Takes a frame from a dequeued buffer and copies its fields one by one into the
        /// callback-shaped descriptor, so the rest of the class reads a single layout. Width,
        /// height, format and size narrow to int, and the 64-bit image pointer goes through long
        /// into IntPtr. The buffer handle, buffer ID and offsets are kept in separate fields.
        /// </summary>
        public void SetDQBufFrameData(IntPtr pFrameBuffer,GX_FRAME_BUFFER pFrameData)
        {
            m_pFrameData.status = pFrameData.nStatus;
            m_pFrameData.pImgBuf = new IntPtr((long)pFrameData.pImgBuf);
            m_pFrameData.nImgSize = (int)pFrameData.nImgSize;
            m_pFrameData.nWidth = (int)pFrameData.nWidth;
            m_pFrameData.nHeight = (int)pFrameData.nHeight;
            m_pFrameData.nPixelFormat = (int)pFrameData.nPixelFormat;
            m_pFrameData.nFrameID = pFrameData.nFrameID;
            m_pFrameData.nTimestamp = pFrameData.nTimestamp;
            m_pFrameData.pUserParam = pFrameData.pUserParam;
            m_pFrameBuffer = pFrameBuffer;
            m_nBufId = pFrameData.nBufID;
            m_nOffsetX = pFrameData.nOffsetX;
            m_nOffsetY = pFrameData.nOffsetY;
           
            // The chunk handle is copied as well. A zero handle later makes
            // GetChunkDataFeatureControl throw.
            m_pFrameData.pChunkDataHandle = pFrameData.pChunkDataHandle;

            //如果设置了新的buffer,需要把标志位置为true;
            m_bIsUpdateToRaw8 = true;
            m_bIsUpdateToRGB24 = true;
            m_bIsUpdateImgProcess = true;
        }
        
        /// <summary>
        /// Frees the work buffers and forgets the cached results, before the object takes its next
        /// frame. The converter handle stays.
        /// </summary>
        public void Destroy()
        {
            // Holding the lock means no locked conversion can be writing into these buffers while
            // they are freed.
            lock (m_objLocker)
            {
                UtilsHelper.FreeHGlobal(ref m_pConvertRGB24);
                UtilsHelper.FreeHGlobal(ref m_pConvertBit8Temp);
                UtilsHelper.FreeHGlobal(ref m_pConvertBit8);
                UtilsHelper.FreeHGlobal(ref m_pProcessRGB24);
                UtilsHelper.FreeHGlobal(ref m_parrCC);
                UtilsHelper.FreeHGlobal(ref m_pProLut);
                // Raising all three flags makes the next call of each conversion recompute, even
                // with the same settings as before.
                m_nLutLength = 0;
                m_bIsUpdateToRaw8 = true;
                m_bIsUpdateToRGB24 = true;
                m_bIsUpdateImgProcess = true;
                m_chunkDataFeatureCtl = null;
            }
        }

        public IntPtr GetFrameBuffer()
        {
            return m_pFrameBuffer;
        }
        public override GX_FRAME_STATUS_LIST GetStatus()
        {
            return m_pFrameData.status;
        }
        public override UInt64 GetPayloadSize()
        {
            return (UInt64)m_pFrameData.nImgSize;
        }
        public override UInt64 GetWidth()
        {
            return (UInt64)m_pFrameData.nWidth;
        }
        public override UInt64 GetHeight()
        {
            return (UInt64)m_pFrameData.nHeight;
        }
        public override GX_PIXEL_FORMAT_ENTRY GetPixelFormat()
        {
            return (GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat;
        }
        public override UInt64 GetFrameID()
        {
            return m_pFrameData.nFrameID;
        }
        public override UInt64 GetTimeStamp()
        {
            return m_pFrameData.nTimestamp;
        }
        /// <summary>
        /// Returns the camera's raw pixel pointer itself. No copy is made, and nothing in this
        /// class frees it.
        /// </summary>
        public override IntPtr GetBuffer()
        {
            return m_pFrameData.pImgBuf;
        }
        /// <summary>
        /// Copies the whole raw payload (GetPayloadSize bytes), so the destination must hold at
        /// least that many: 307200 for a 640x480 Mono8 frame, twice that for Mono12.
        /// </summary>
        public override void GetBuffer(byte[] pDstBuffer)
        {
            Marshal.Copy(m_pFrameData.pImgBuf, pDstBuffer, 0, m_pFrameData.nImgSize);
        }
        public override IntPtr GetUserParam()
        {
            return m_pFrameData.pUserParam;
        }
        /// <summary>
        /// Returns a pointer into m_pConvertBit8. The format and valid-bit pair is checked before
        /// the lock is taken. Conversion runs when a new frame has arrived or the valid bits differ
        /// from the last call; otherwise the stored result is returned. Example: two calls with the
        /// same bits on one frame convert once, and a third call with other bits converts again and
        /// records them.
        /// </summary>
        public override IntPtr ConvertToRaw8(GX_VALID_BIT_LIST emValidBits)
        {
            ImageHelper.CheckValidBit((GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat, emValidBits);
            lock (m_objLocker)
            {
                if (m_bIsUpdateToRaw8)
                {
                    __ConvertToRaw8(emValidBits);
                    m_bIsUpdateToRaw8 = false;
                }
                else
                {
                    if (m_emValidBits8 != emValidBits)
                    {
                        __ConvertToRaw8(emValidBits);
                    }
                }
                //更新上一次转换的有效位;
                m_emValidBits8 = emValidBits;

                return m_pConvertBit8;
            }
        }
        public override void ConvertToRaw8(GX_VALID_BIT_LIST emValidBits, byte[] pDstBuffer)
        {
            ImageHelper.CheckValidBit((GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat, emValidBits);

            lock (m_objLocker)
            {
                if (m_bIsUpdateToRaw8)
                {
                    __ConvertToRaw8(emValidBits);
                    m_bIsUpdateToRaw8 = false;
                }
                else
                {
                    if (m_emValidBits8 != emValidBits)
                    {
                        __ConvertToRaw8(emValidBits);
                    }
                }

                // Width*height bytes are copied out, 307200 for 640x480, so pDstBuffer must be at
                // least that long.
                int nImgSize = m_pFrameData.nWidth * m_pFrameData.nHeight;
                Marshal.Copy(m_pConvertBit8, pDstBuffer, 0, nImgSize);

                //更新上一次转换的有效位;
                m_emValidBits8 = emValidBits;
            }
        }
        /// <summary>
        /// Reconverts when a new frame has arrived, or when the valid bits, the Bayer type or the
        /// flip differ from the last RGB24 call. Example: (bits A, type T, false) converts,
        /// repeating it reuses the result, and (A, T, true) converts again and records true.
        /// </summary>
        public override IntPtr ConvertToRGB24(GX_VALID_BIT_LIST emValidBits, GX_BAYER_CONVERT_TYPE_LIST emConvertType, bool bFlip)
        {
            ImageHelper.CheckValidBit((GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat, emValidBits);
            //目标缓存已经有对应结果的图,不需要再转换;
            bool bIsSameConvertParam = false;

            lock (m_objLocker)
            {
                // This comparison is made under the lock.
                bIsSameConvertParam = ((m_emValidBits24 == emValidBits) && (m_emConvertType24 == emConvertType) && (m_bFlip24 == bFlip));
                if (m_bIsUpdateToRGB24)
                {
                    __ConvertToRGB24(emValidBits, emConvertType, bFlip);
                    m_bIsUpdateToRGB24 = false;
                }
                else
                {
                    if (!bIsSameConvertParam)
                    {
                        __ConvertToRGB24(emValidBits, emConvertType, bFlip);
                    }
                }

                // The settings are recorded after the conversion, so the next call compares
                // against what the buffer now holds.
                m_emValidBits24 = emValidBits;
                m_emConvertType24 = emConvertType;
                m_bFlip24 = bFlip;
            }

            // The pointer stays the same until Destroy. Its contents change whenever a later call
            // reconverts.
            return m_pConvertRGB24;
        }
        public override void ConvertToRGB24(GX_VALID_BIT_LIST emValidBits, GX_BAYER_CONVERT_TYPE_LIST emConvertType, bool bFlip, byte[] pDstBuffer)
        {
            ImageHelper.CheckValidBit((GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat, emValidBits);
            //目标缓存已经有对应结果的图,不需要再转换;
            bool bIsSameConvertParam = false;
            
            lock (m_objLocker)
            {
                bIsSameConvertParam = ((m_emValidBits24 == emValidBits) && (m_emConvertType24 == emConvertType) && (m_bFlip24 == bFlip));
                if (m_bIsUpdateToRGB24)
                {
                   __ConvertToRGB24(emValidBits, emConvertType,bFlip);
                    m_bIsUpdateToRGB24 = false;
                }
                else
                {
                    if (!bIsSameConvertParam)
                    {
                        __ConvertToRGB24(emValidBits, emConvertType, bFlip);
                    }
                }

                m_emValidBits24 = emValidBits;
                m_emConvertType24 = emConvertType;
                m_bFlip24 = bFlip;

                // Three bytes per pixel: 640x480 copies 921600 bytes, so pDstBuffer must be at
                // least that long.
                int nImgSize = m_pFrameData.nWidth * m_pFrameData.nHeight * 3;
                Marshal.Copy(m_pConvertRGB24, pDstBuffer, 0, nImgSize);
            }
        }
        /// <summary>
        /// Dispatches by format. RGB-family frames are enhanced on every call with no caching. Mono
        /// frames go through __MonoProcess, and every other format is treated as Bayer through
        /// __ColorProcess; both of these reuse the last result when the settings match. Each path
        /// writes m_pProcessRGB24, and the pointer to it is returned. A null config throws
        /// INVALID_PARAMETER before any work.
        /// </summary>
        public override IntPtr ImageProcess(IImageProcessConfig objCfg)
        {
            GX_VALID_BIT_LIST emValidBits = (GX_VALID_BIT_LIST)(GX_VALID_BIT_LIST_INIT);
            IntPtr pRgb = IntPtr.Zero;

            if (null == objCfg)
            {
                throw new CGalaxyException(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "NULL pointer dereferenced");
            }
            emValidBits = objCfg.GetValidBit();
            ImageHelper.CheckValidBit((GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat, emValidBits);

            //图像处理接口是本地实现的;
            CImageProcessConfig objCImageCfg = (CImageProcessConfig)objCfg;

            lock (m_objLocker)
            {
                //根据需求进行彩色图像数据处理
                if (ImageHelper.GEV_IS_RGB((UInt32)m_pFrameData.nPixelFormat))
                {
                    __RGBImgProcess(ref objCImageCfg);
                    return m_pProcessRGB24;
                }
                else if (ImageHelper.GEV_IS_GRAY((UInt32)m_pFrameData.nPixelFormat))
                {
                    __MonoProcess(objCImageCfg);
                    pRgb = m_pProcessRGB24;
                }
                else
                {
                    __ColorProcess(objCImageCfg);
                    pRgb = m_pProcessRGB24;
                }
            }

            return pRgb;
        }

        /// <summary>
        /// Fills m_pConvertBit8 with one byte per pixel from the current frame. An empty frame
        /// throws OUT_OF_RANGE, and RGB frames throw INVALID_CALL because they have no
        /// single-channel form here.
        /// </summary>
        private void __ConvertToRaw8(GX_VALID_BIT_LIST emValidBits)
        {
            int nImgSize = m_pFrameData.nWidth * m_pFrameData.nHeight;
            if (nImgSize <= 0)
            {
                throw new CGalaxyException(GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, "Buffer length should not be zero");
            }

            if (ImageHelper.GEV_IS_RGB((UInt32)m_pFrameData.nPixelFormat))
            {
                throw new CGalaxyException(GX_STATUS_LIST.GX_STATUS_INVALID_CALL, "Invalid operation");
            }

            //创建一块推荐大小的图像数据缓冲区;
            if (m_pConvertBit8 == IntPtr.Zero)
            {
                m_pConvertBit8 = Marshal.AllocHGlobal(nImgSize);
            }

            // Three routes. 8-bit formats are copied as they are. Packed formats go through the
            // converter to Mono8. All remaining formats go through DxRaw16toRaw8 with the
            // requested valid bits.
            if (ImageHelper.IsPixelFormat8(m_pFrameData.nPixelFormat))
            {
                UtilsHelper.Memcpy(m_pFrameData.pImgBuf, m_pFrameData.nImgSize, m_pConvertBit8, nImgSize);
            }
            else if (ImageHelper.GX_PIXEL_IS_PACKED((UInt32)m_pFrameData.nPixelFormat))
            {
                // Output format and valid bits are set again on every call, because other paths
                // leave the shared converter set for BGR8.
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetOutputPixelFormat(m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO8), "DxImageFormatConvertSetOutputPixelFormat");
                int nInBufLen = 0;
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(
                m_hImgFormatConvert, (GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat, (uint)m_pFrameData.nWidth,
                (uint)m_pFrameData.nHeight, ref nInBufLen), "DxImageFormatConvertGetBufferSizeForConversion");
                int nOutBufLen = 0;
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(
                    m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO8, (uint)m_pFrameData.nWidth,
                    (uint)m_pFrameData.nHeight, ref nOutBufLen), "DxImageFormatConvertGetBufferSizeForConversion");
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetValidBits(m_hImgFormatConvert, emValidBits), "DxImageFormatConvertSetValidBits");
                // The final false means the Raw8 output is never flipped.
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvert(
                    m_hImgFormatConvert, m_pFrameData.pImgBuf, m_pFrameData.nImgSize, m_pConvertBit8,
                    nOutBufLen, (GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat, (uint)m_pFrameData.nWidth,
                    (uint)m_pFrameData.nHeight, false), "DxImageFormatConvert");
            }
            else
            {
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxRaw16toRaw8(
                    m_pFrameData.pImgBuf, m_pConvertBit8, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, emValidBits), "DxRaw16toRaw8");
            }
        }

        /// <summary>
        /// Writes width*height*3 bytes into m_pConvertRGB24. RGB8 and YUV frames are converted to
        /// BGR8 order, BGR8 frames are copied as they are (flipped ones go through the converter),
        /// and Bayer frames are demosaiced using their colour filter layout.
        /// </summary>
        private void __ConvertToRGB24(GX_VALID_BIT_LIST emValidBits, GX_BAYER_CONVERT_TYPE_LIST emConvertType, bool bFlip)
        {
            // Stays NONE unless the Bayer branch reads the layout from the pixel format.
            GX_PIXEL_COLOR_FILTER emPixelColorFilter = GX_PIXEL_COLOR_FILTER.NONE;
            int nImgSize = m_pFrameData.nWidth * m_pFrameData.nHeight;
            int nOutSize = m_pFrameData.nWidth * m_pFrameData.nHeight * 3;
            // The check uses width*height, not the output size. A 640x480 frame passes and needs
            // 921600 output bytes.
            if (nImgSize <= 0)
            {
                throw new CGalaxyException(GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, "Buffer length should not be zero");
            }
            //分配一个目标图像长度的转到24位彩色图的工作缓存;
            if (IntPtr.Zero == m_pConvertRGB24)
            {
                m_pConvertRGB24 = Marshal.AllocHGlobal(nOutSize);
            }

            // RGB8 and YUV frames, and BGR8 frames that must be flipped, go through the converter
            // to BGR8, which applies the flip. An unflipped BGR8 frame is already in output order
            // and is copied as it is in the next branch.
            if (ImageHelper.GEV_IS_RGB8((UInt32)m_pFrameData.nPixelFormat) || ImageHelper.GEV_IS_YUV((UInt32)m_pFrameData.nPixelFormat) || (ImageHelper.GEV_IS_BGR8((UInt32)m_pFrameData.nPixelFormat) && bFlip))//RGB8
            {
                
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetOutputPixelFormat(m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8), "DxImageFormatConvertSetOutputPixelFormat");

                int nInBufLen = 0;
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(
                    m_hImgFormatConvert, (GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat, (uint)m_pFrameData.nWidth,
                    (uint)m_pFrameData.nHeight, ref nInBufLen), "DxImageFormatConvertGetBufferSizeForConversion");
                int nOutBufLen = 0;
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(
                    m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8, (uint)m_pFrameData.nWidth,
                    (uint)m_pFrameData.nHeight, ref nOutBufLen), "DxImageFormatConvertGetBufferSizeForConversion");
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetValidBits(m_hImgFormatConvert, emValidBits), "DxImageFormatConvertGetBufferSizeForConversion");


                // The input length passed is nInBufLen, the converter's size for the frame format,
                // not the payload size.
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvert(
                    m_hImgFormatConvert, m_pFrameData.pImgBuf, nInBufLen, m_pConvertRGB24,
                    nOutBufLen, (GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat, (uint)m_pFrameData.nWidth,
                    (uint)m_pFrameData.nHeight, bFlip), "DxImageFormatConvert");
            }
            else if (ImageHelper.GEV_IS_BGR8((UInt32)m_pFrameData.nPixelFormat))
            {
                //RGB buffer COPY
                UtilsHelper.Memcpy(m_pFrameData.pImgBuf, m_pFrameData.nImgSize, m_pConvertRGB24, nOutSize);
            }
            else
            {
                // Any format that is not RGB8, YUV or BGR8 is treated as Bayer. The filter layout
                // taken from the format and emConvertType are both passed to the demosaic call.
                emPixelColorFilter = ImageHelper.GetPixelColorFilter((GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat);
                if (ImageHelper.IsPixelFormat8(m_pFrameData.nPixelFormat))//GVSP_8BIT
                {
                    ErrorHelper.CheckDxErrorCode(DxImageProc.DxRaw8toRGB24(m_pFrameData.pImgBuf, m_pConvertRGB24, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, emConvertType, emPixelColorFilter, bFlip), "DxRaw8toRGB24");
                }
                else
                {
                    // Packed Bayer goes through the converter straight to BGR8, with the flip
                    // applied there.
                    if (ImageHelper.GX_PIXEL_IS_PACKED((UInt32)m_pFrameData.nPixelFormat))
                    {
                        ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetOutputPixelFormat(m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8), "DxImageFormatConvertSetOutputPixelFormat");
                        int nInBufLen = 0;
                        ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(
                        m_hImgFormatConvert, (GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat, (uint)m_pFrameData.nWidth,
                        (uint)m_pFrameData.nHeight, ref nInBufLen), "DxImageFormatConvertGetBufferSizeForConversion");
                        int nOutBufLen = 0;
                        ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(
                            m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_RGB8, (uint)m_pFrameData.nWidth,
                            (uint)m_pFrameData.nHeight, ref nOutBufLen), "DxImageFormatConvertGetBufferSizeForConversion");
                        ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetValidBits(m_hImgFormatConvert, emValidBits), "DxImageFormatConvertSetValidBits");
                        ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvert(
                            m_hImgFormatConvert, m_pFrameData.pImgBuf, nInBufLen, m_pConvertRGB24,
                            nOutBufLen, (GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat, (uint)m_pFrameData.nWidth,
                            (uint)m_pFrameData.nHeight, bFlip), "DxImageFormatConvert");
                    }
                    else
                    {
                        // Unpacked high-bit Bayer takes two steps: DxRaw16toRaw8 writes to
                        // m_pConvertBit8Temp using the valid bits, then DxRaw8toRGB24 demosaics
                        // from there.
                        if (IntPtr.Zero == m_pConvertBit8Temp)
                        {
                            m_pConvertBit8Temp = Marshal.AllocHGlobal(nImgSize);
                        }
                        ErrorHelper.CheckDxErrorCode(DxImageProc.DxRaw16toRaw8(m_pFrameData.pImgBuf, m_pConvertBit8Temp, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, emValidBits), "DxRaw16toRaw8");
                        ErrorHelper.CheckDxErrorCode(DxImageProc.DxRaw8toRGB24(m_pConvertBit8Temp, m_pConvertRGB24, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, emConvertType, emPixelColorFilter, bFlip), "DxRaw8toRGB24");
                    }
                }
            }
        }

        /// <summary>
        /// Enhances an RGB-family frame into m_pProcessRGB24 in BGR order. The first enhancement
        /// reads the frame in its own channel order. RGB8 output is then converted to BGR8 with the
        /// flip option. BGR8 with flip is flipped row by row. Any other case converts the frame to
        /// BGR8 and enhances that result, replacing the first one. Missing gamma or contrast tables
        /// throw INVALID_PARAMETER.
        /// </summary>
        private void __RGBImgProcess(ref CImageProcessConfig objCImageCfg)
        {
            DX_RGB_CHANNEL_ORDER emRGBChannelOrder;
            int nOutSize = m_pFrameData.nWidth * m_pFrameData.nHeight * 3;

            bool bIsRGB8 = ImageHelper.GEV_IS_RGB8((UInt32)m_pFrameData.nPixelFormat);
            if (bIsRGB8)
            {
                emRGBChannelOrder = DX_RGB_CHANNEL_ORDER.DX_ORDER_RGB;
            }
            else//bgr8
            {
                emRGBChannelOrder = DX_RGB_CHANNEL_ORDER.DX_ORDER_BGR;
            }

            IntPtr pGammaLut = objCImageCfg.GetGammatLut();
            IntPtr pContrastLut = objCImageCfg.GetContrastLut();

            if ((IntPtr.Zero == pGammaLut) || (IntPtr.Zero == pContrastLut))
            {
                throw new CGalaxyException(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "NULL pointer dereferenced pGammaLut/pContrasrLut");
            }

            //分配一个目标图像长度*3的的工作缓存;
            if (m_pProcessRGB24 == IntPtr.Zero)
            {
                m_pProcessRGB24 = Marshal.AllocHGlobal(nOutSize);
            }

            if (ImageHelper.GEV_IS_BGR8((UInt32)m_pFrameData.nPixelFormat) || ImageHelper.GEV_IS_RGB8((UInt32)m_pFrameData.nPixelFormat))
            {
                ErrorHelper.CheckDxErrorCode(
                    DxImageProc.DxImageImprovmentEx(m_pFrameData.pImgBuf, m_pProcessRGB24, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight,
                    objCImageCfg.GetColorCorrectionParam(), pContrastLut, pGammaLut, emRGBChannelOrder), "DxImageImprovmentEx");
            }

            GX_PIXEL_FORMAT_ENTRY enuPixelFormat = (GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat;
            if (bIsRGB8)
            {
                int nInBufLen = 0;
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(
                    m_hImgFormatConvert, enuPixelFormat, (uint)m_pFrameData.nWidth,
                    (uint)m_pFrameData.nHeight, ref nInBufLen), "DxImageFormatConvertGetBufferSizeForConversion");
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetOutputPixelFormat(
                    m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8), "DxImageFormatConvertSetOutputPixelFormat");
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetValidBits(m_hImgFormatConvert, objCImageCfg.GetValidBit()), "DxImageFormatConvertSetValidBits");
                int nConvertBufLen = 0;
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(
                    m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8, (uint)m_pFrameData.nWidth,
                    (uint)m_pFrameData.nHeight, ref nConvertBufLen), "DxImageFormatConvertGetBufferSizeForConversion");
                // The conversion writes to a temporary buffer and is copied back, because
                // m_pProcessRGB24 is the input of this same conversion.
                IntPtr pBufConvert = Marshal.AllocHGlobal(nConvertBufLen);
                ErrorHelper.CheckPointer(pBufConvert);
                // The status is kept in ret and checked only after the copy back and the free, so
                // the temporary buffer is released whatever the converter returned.
                int ret = DxImageProc.DxImageFormatConvert(
                    m_hImgFormatConvert, m_pProcessRGB24, nInBufLen, pBufConvert,
                    nConvertBufLen, enuPixelFormat, (uint)m_pFrameData.nWidth,
                    (uint)m_pFrameData.nHeight, objCImageCfg.IsConvertFlip());
                UtilsHelper.Memcpy(pBufConvert, nConvertBufLen, m_pProcessRGB24, nOutSize);
                Marshal.FreeHGlobal(pBufConvert);
                ErrorHelper.CheckDxErrorCode(ret, "DxImageFormatConvert");
            }
            else
            {
                // A flipped BGR8 frame needs no channel change, so the enhanced image from above
                // is flipped row by row and the method ends.
                if (ImageHelper.GEV_IS_BGR8((UInt32)m_pFrameData.nPixelFormat) && objCImageCfg.IsConvertFlip())
                {
                    __FlipImagebuffer();
                    return;
                }
                int nInBufLen = 0;
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(
                    m_hImgFormatConvert, enuPixelFormat, (uint)m_pFrameData.nWidth,
                    (uint)m_pFrameData.nHeight, ref nInBufLen), "DxImageFormatConvertGetBufferSizeForConversion");
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetOutputPixelFormat(
                    m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8), "DxImageFormatConvertSetOutputPixelFormat");
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetValidBits(m_hImgFormatConvert, objCImageCfg.GetValidBit()), "DxImageFormatConvertSetValidBits");

                int nProcessBufLen = 0;
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(
                    m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8, (uint)m_pFrameData.nWidth,
                    (uint)m_pFrameData.nHeight, ref nProcessBufLen), "DxImageFormatConvertGetBufferSizeForConversion");
                // The raw frame is converted to BGR8 into this temporary buffer, which then
                // becomes the input of the enhancement.
                IntPtr pBufProcess = Marshal.AllocHGlobal(nProcessBufLen);
                ErrorHelper.CheckPointer(pBufProcess);
                int nConvertRet = DxImageProc.DxImageFormatConvert(
                    m_hImgFormatConvert, m_pFrameData.pImgBuf, nInBufLen, pBufProcess,
                    nProcessBufLen, enuPixelFormat, (uint)m_pFrameData.nWidth,
                    (uint)m_pFrameData.nHeight, objCImageCfg.IsConvertFlip());
                // On a failed conversion the temporary buffer is freed before the status is
                // reported.
                if (nConvertRet != (int)DX_STATUS.DX_OK)
                {
                    Marshal.FreeHGlobal(pBufProcess);
                    ErrorHelper.CheckDxErrorCode(nConvertRet, "DxImageFormatConvert");
                }
                int ret = DxImageProc.DxImageImprovmentEx(
                    pBufProcess, m_pProcessRGB24, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight,
                    objCImageCfg.GetColorCorrectionParam(), pContrastLut, pGammaLut, emRGBChannelOrder);

                // Freed before the enhancement status is checked, so it is released on success and
                // on failure alike.
                Marshal.FreeHGlobal(pBufProcess);
                ErrorHelper.CheckDxErrorCode(ret, "DxImageImprovmentEx");
            }
        }

        /// <summary>
        /// Flips m_pProcessRGB24 vertically through two managed arrays of width*height*3 bytes: row
        /// i moves to row height-1-i. Example: width 4 and height 3 give a step of 12, so row 0 at
        /// offset 0 lands at offset 24, and row 2 at offset 24 lands at offset 0.
        /// </summary>
        private void __FlipImagebuffer()
        {
            UInt32 nWidth = (UInt32)m_pFrameData.nWidth;
            UInt32 nHeight = (UInt32)m_pFrameData.nHeight;
            UInt32 nStep = nWidth * 3;
            UInt32 nTotalSize = nStep * nHeight;

            byte[] bytesTemp = new byte[nTotalSize];
            byte[] bytesRGB24 = new byte[nTotalSize];

            Marshal.Copy(m_pProcessRGB24, bytesRGB24, 0, (int)nTotalSize);
            for (UInt32 i = 0; i < nHeight; i++)
            {
                System.Buffer.BlockCopy(bytesRGB24, (int)(i * nWidth) * 3,
                bytesTemp, ((int)(nHeight - i) - 1) * (int)(nWidth) * 3, (int)nWidth * 3);
            }
            Marshal.Copy(bytesTemp, 0, m_pProcessRGB24, (int)nTotalSize);
        }

        /// <summary>
        /// __IsCfgParamSame runs first, even when the new-frame flag forces processing, because on
        /// its first call it clones the config into m_imageProcessConfig, which __ColorImgProcess
        /// then writes into. After a new frame, processing always runs; otherwise it runs only when
        /// a compared setting has changed.
        /// </summary>
        private void __ColorProcess(CImageProcessConfig objCfg)
        {
            bool bIsCfgParamSame = __IsCfgParamSame(objCfg);
            if (m_bIsUpdateImgProcess)
            {
                __ColorImgProcess(objCfg);
                m_bIsUpdateImgProcess = false;
                return;
            }

            if (!bIsCfgParamSame)
            {
                __ColorImgProcess(objCfg);
            }

        }
        /// <summary>
        /// Runs Bayer processing into m_pProcessRGB24 at width*height*3 bytes. The LUT and the
        /// colour correction data are built first. 8-bit frames go straight to DxRaw8ImgProcess;
        /// other frames are first reduced to 8 bits in m_pConvertBit8Temp using the config's valid
        /// bits.
        /// </summary>
        private void __ColorImgProcess(CImageProcessConfig objCfg)
        {
            COLOR_IMG_PROCESS stColorImgProcess = new COLOR_IMG_PROCESS();
            GX_VALID_BIT_LIST emValidBits = (GX_VALID_BIT_LIST)(GX_VALID_BIT_LIST_INIT);

            int nImgSize = m_pFrameData.nWidth * m_pFrameData.nHeight;
            int nOutSize = m_pFrameData.nWidth * m_pFrameData.nHeight * 3;
            if (nImgSize <= 0) {
                throw new CGalaxyException(GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, "Buffer length should not be zero");
            }

            //保存上一次的转换有效位数；
            emValidBits = objCfg.GetValidBit();
            __GetColorImgProcess(ref objCfg, ref stColorImgProcess);

            //创建一个推荐大小的图像数据缓冲区;
            if (IntPtr.Zero == m_pProcessRGB24)
            {
                m_pProcessRGB24 = Marshal.AllocHGlobal(nOutSize);
            }

            if (ImageHelper.IsPixelFormat8(m_pFrameData.nPixelFormat))//GVSP_8BIT
            {
                //执行Byare图像处理;
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxRaw8ImgProcess(m_pFrameData.pImgBuf, m_pProcessRGB24, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, ref stColorImgProcess), "DxRaw8ImgProcess");
            }
            else
            {
                //16位黑白相机或者10/12数据左移，16位彩色相机数据左移
                if (IntPtr.Zero == m_pConvertBit8Temp)
                {
                    m_pConvertBit8Temp = Marshal.AllocHGlobal((nImgSize));
                }
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxRaw16toRaw8(m_pFrameData.pImgBuf, m_pConvertBit8Temp, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, emValidBits), "DxRaw16toRaw8");
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxRaw8ImgProcess(m_pConvertBit8Temp, m_pProcessRGB24, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, ref stColorImgProcess), "DxRaw8ImgProcess");
            }

            // The applied settings are recorded only after the processing calls, so the next
            // comparison checks against the settings that produced the current buffer.
            m_imageProcessConfig.SetContrastParam(objCfg.GetContrastParam());
            m_imageProcessConfig.SetConvertType(objCfg.GetConvertType());
            m_imageProcessConfig.SetGammaParam(objCfg.GetGammaParam());
            m_imageProcessConfig.SetLightnessParam(objCfg.GetLightnessParam());
            m_imageProcessConfig.SetSaturationParam(objCfg.GetSaturationParam());
            m_imageProcessConfig.SetSharpenParam(objCfg.GetSharpenParam());
            m_imageProcessConfig.SetValidBit(objCfg.GetValidBit());
            m_imageProcessConfig.EnableColorCorrection(objCfg.IsColorCorrection());
            m_imageProcessConfig.EnableConvertFlip(objCfg.IsConvertFlip());
            m_imageProcessConfig.EnableDefectivePixelCorrect(objCfg.IsDefectivePixelCorrect());
            m_imageProcessConfig.EnableDenoise(objCfg.IsDenoise());
            m_imageProcessConfig.EnableSharpen(objCfg.IsSharpen());

            //复制设置的参数为上一次彩色图像处理参数;
            m_imageProcessConfig.EnableColorCorrection(objCfg.IsColorCorrection());
        }

        /// <summary>
        /// Same order as __ColorProcess: the comparison call also creates m_imageProcessConfig on
        /// first use.
        /// </summary>
        private void __MonoProcess(CImageProcessConfig objCfg)
        {
            bool bIsCfgParamSame = __IsCfgParamSame(objCfg);
            if (m_bIsUpdateImgProcess)
            {
                __MonoImgProcess(objCfg);
                m_bIsUpdateImgProcess = false;
                return;
            }

            if (!bIsCfgParamSame)
            {
                __MonoImgProcess(objCfg);
            }
        }

        /// <summary>
        /// Mono processing into m_pProcessRGB24 at one byte per pixel. 8-bit frames go straight to
        /// DxMono8ImgProcess. Packed formats are converted to Mono8, and other formats go through
        /// DxRaw16toRaw8; both write to m_pConvertBit8Temp, which then feeds DxMono8ImgProcess.
        /// </summary>
        private void __MonoImgProcess(CImageProcessConfig objCfg)
        {
            int nImgSize = m_pFrameData.nWidth * m_pFrameData.nHeight;
            if (nImgSize <= 0)
            {
                throw new CGalaxyException(GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, "Buffer length should not be zero");
            }

            MONO_IMG_PROCESS stMonoImgProcess = new MONO_IMG_PROCESS();
            GX_VALID_BIT_LIST emValidBits = (GX_VALID_BIT_LIST)(GX_VALID_BIT_LIST_INIT);

            //保存上一次的转换有效位数；
            emValidBits = objCfg.GetValidBit();
            __GetMonoImgProcess(ref objCfg, ref stMonoImgProcess);

            //创建一个推荐大小的图像数据缓冲区;
            if (IntPtr.Zero == m_pProcessRGB24)
            {
                // When no earlier path has allocated it, it is allocated here at width*height, one
                // byte per pixel.
                m_pProcessRGB24 = Marshal.AllocHGlobal(nImgSize);
            }

            if (ImageHelper.IsPixelFormat8(m_pFrameData.nPixelFormat))//GVSP_8BIT
            {
                //执行图像处理;
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxMono8ImgProcess(m_pFrameData.pImgBuf, m_pProcessRGB24, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, ref stMonoImgProcess), "DxMono8ImgProcess");
            }
            else
            {
                //16位黑白相机数据左移
                if (IntPtr.Zero == m_pConvertBit8Temp)
                {
                    m_pConvertBit8Temp = Marshal.AllocHGlobal((nImgSize));
                }
                GX_PIXEL_FORMAT_ENTRY enuPixelFormat = (GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat;
                if (ImageHelper.GX_PIXEL_IS_PACKED((UInt32)enuPixelFormat))
                {
                    ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetOutputPixelFormat(m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO8), "DxImageFormatConvertSetOutputPixelFormat");
                    int nInBufLen = 0;
                    ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(
                        m_hImgFormatConvert, enuPixelFormat, (uint)m_pFrameData.nWidth,
                        (uint)m_pFrameData.nHeight, ref nInBufLen), "DxImageFormatConvertGetBufferSizeForConversion");
                    int nOutBufLen = 0;
                    ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(
                        m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO8, (uint)m_pFrameData.nWidth,
                        (uint)m_pFrameData.nHeight, ref nOutBufLen), "DxImageFormatConvertGetBufferSizeForConversion");
                    ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetValidBits(m_hImgFormatConvert, emValidBits), "DxImageFormatConvertSetValidBits");
                    // The final false means no flip happens at this unpacking step.
                    ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvert(
                        m_hImgFormatConvert, m_pFrameData.pImgBuf, nInBufLen, m_pConvertBit8Temp,
                        nOutBufLen, enuPixelFormat, (uint)m_pFrameData.nWidth,
                        (uint)m_pFrameData.nHeight, false), "DxImageFormatConvert");
                }
                else
                {
                    ErrorHelper.CheckDxErrorCode(DxImageProc.DxRaw16toRaw8(m_pFrameData.pImgBuf, m_pConvertBit8Temp, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, emValidBits), "DxRaw16toRaw8");
                }
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxMono8ImgProcess(m_pConvertBit8Temp, m_pProcessRGB24, (uint)m_pFrameData.nWidth, (uint)m_pFrameData.nHeight, ref stMonoImgProcess), "DxMono8ImgProcess");
            }

            // Only the seven settings that the mono comparison reads are recorded. Colour-only
            // settings keep their earlier values.
            m_imageProcessConfig.SetContrastParam(objCfg.GetContrastParam());
            m_imageProcessConfig.SetGammaParam(objCfg.GetGammaParam());
            m_imageProcessConfig.SetLightnessParam(objCfg.GetLightnessParam());
            m_imageProcessConfig.SetSharpenParam(objCfg.GetSharpenParam());
            m_imageProcessConfig.SetValidBit(objCfg.GetValidBit());
            m_imageProcessConfig.EnableDefectivePixelCorrect(objCfg.IsDefectivePixelCorrect());
            m_imageProcessConfig.EnableSharpen(objCfg.IsSharpen());
        }

        /// <summary>
        /// The very first call clones the config as the baseline and returns false. Non-gray
        /// formats compare twelve settings and gray formats compare seven. Example: on a mono
        /// frame, changing only saturation returns true and processing is skipped.
        /// </summary>
        private bool __IsCfgParamSame(CImageProcessConfig objCfg)
        {
            bool bIsSame = false;
            if (null == m_imageProcessConfig)
            {
                m_imageProcessConfig = objCfg.Clone();
                return bIsSame;
            }

            if (!ImageHelper.GEV_IS_GRAY((UInt32)m_pFrameData.nPixelFormat))
            {
                bIsSame = ((m_imageProcessConfig.GetContrastParam() == objCfg.GetContrastParam())
                        && (m_imageProcessConfig.GetConvertType() == objCfg.GetConvertType())
                        && (m_imageProcessConfig.GetGammaParam() == objCfg.GetGammaParam())
                        && (m_imageProcessConfig.GetLightnessParam() == objCfg.GetLightnessParam())
                        && (m_imageProcessConfig.GetSaturationParam() == objCfg.GetSaturationParam())
                        && (m_imageProcessConfig.GetSharpenParam() == objCfg.GetSharpenParam())
                        && (m_imageProcessConfig.GetValidBit() == objCfg.GetValidBit())
                        && (m_imageProcessConfig.IsConvertFlip() == objCfg.IsConvertFlip())
                        && (m_imageProcessConfig.IsDefectivePixelCorrect() == objCfg.IsDefectivePixelCorrect())
                        && (m_imageProcessConfig.IsDenoise() == objCfg.IsDenoise())
                        && (m_imageProcessConfig.IsSharpen() == objCfg.IsSharpen())
                        && (m_imageProcessConfig.IsColorCorrection() == objCfg.IsColorCorrection()));
            }
            else
            {
                bIsSame = ((m_imageProcessConfig.GetContrastParam() == objCfg.GetContrastParam())
                        && (m_imageProcessConfig.GetGammaParam() == objCfg.GetGammaParam())
                        && (m_imageProcessConfig.GetLightnessParam() == objCfg.GetLightnessParam())
                        && (m_imageProcessConfig.GetSharpenParam() == objCfg.GetSharpenParam())
                        && (m_imageProcessConfig.GetValidBit() == objCfg.GetValidBit())
                        && (m_imageProcessConfig.IsDefectivePixelCorrect() == objCfg.IsDefectivePixelCorrect())
                        && (m_imageProcessConfig.IsSharpen() == objCfg.IsSharpen()));
            }

            return bIsSame;
        }

        /// <summary>
        /// Fills the native colour-processing struct. __GetLut and __CalcCCParam must run first,
        /// because the struct takes m_pProLut, m_nLutLength and m_parrCC, which they fill. The
        /// flags become 0 or 1 bytes through Convert.ToByte.
        /// </summary>
        private void __GetColorImgProcess(ref CImageProcessConfig objCfg, ref COLOR_IMG_PROCESS stColorImgProcess)
        {
            GX_BAYER_CONVERT_TYPE_LIST emConvertType = objCfg.GetConvertType();
            GX_PIXEL_COLOR_FILTER emPixelColorFilter = ImageHelper.GetPixelColorFilter((GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat);
            //GetLut
            __GetLut(ref objCfg);
            //在这些函数内部去处理
            __CalcCCParam(ref objCfg);

            stColorImgProcess.bAccelerate = Convert.ToByte(objCfg.IsAccelerate());
            stColorImgProcess.bDefectivePixelCorrect = Convert.ToByte(objCfg.IsDefectivePixelCorrect());
            stColorImgProcess.bDenoise = Convert.ToByte(objCfg.IsDenoise());
            stColorImgProcess.bFlip = Convert.ToByte(objCfg.IsConvertFlip());
            stColorImgProcess.bSharpness = Convert.ToByte(objCfg.IsSharpen());
            stColorImgProcess.cvType = emConvertType;
            stColorImgProcess.emLayOut = emPixelColorFilter;
            stColorImgProcess.fSharpFactor = (float)objCfg.GetSharpenParam();
            stColorImgProcess.parrCC = m_parrCC;
            // The correction data length is fixed at 3*3*2 = 18 whatever the config.
            stColorImgProcess.nCCBufLength = 3 * 3 * 2;
            stColorImgProcess.pProLut = m_pProLut;
            stColorImgProcess.nLutLength = m_nLutLength;
        }

        /// <summary>
        /// Mono counterpart of __GetColorImgProcess. Only the LUT is built; there is no colour
        /// correction, filter layout or Bayer type.
        /// </summary>
        private void __GetMonoImgProcess(ref CImageProcessConfig objCfg, ref MONO_IMG_PROCESS stMonoImgProcess)
        {

            //GetLut
            __GetLut(ref objCfg);

            stMonoImgProcess.bAccelerate = Convert.ToByte(objCfg.IsAccelerate());
            stMonoImgProcess.bDefectivePixelCorrect = Convert.ToByte(objCfg.IsDefectivePixelCorrect());
            stMonoImgProcess.bSharpness = Convert.ToByte(objCfg.IsSharpen());
            stMonoImgProcess.fSharpFactor = (float)objCfg.GetSharpenParam();
            stMonoImgProcess.nLutLength = m_nLutLength;
            stMonoImgProcess.pProLut = m_pProLut;
        }

        /// <summary>
        /// Fills m_pProLut and m_nLutLength from the configuration's contrast, gamma and
        /// lightness.
        /// </summary>
        private void __GetLut(ref CImageProcessConfig objCfg)
        {
            CImageProcessConfig.CalcLut(objCfg.GetContrastParam(), objCfg.GetGammaParam(), objCfg.GetLightnessParam(), ref m_pProLut, ref m_nLutLength);
        }

        /// <summary>
        /// Fills m_parrCC from the configuration's colour correction and saturation.
        /// </summary>
        private void __CalcCCParam(ref CImageProcessConfig objCfg)
        {
            objCfg.CalcCCParam(ref m_parrCC);
        }

        /// <summary>
        /// A handle of 0 means the frame carries no chunk data, and this throws NOT_IMPLEMENTED.
        /// Otherwise one feature control is created on first use for this frame and returned on every
        /// later call for this frame.
        /// </summary>
        public override IGXFeatureControl GetChunkDataFeatureControl()
        {
            if (m_pFrameData.pChunkDataHandle == 0)
            {
                throw new CGalaxyException(GX_STATUS_LIST.GX_STATUS_NOT_IMPLEMENTED, "chunk data is not implemented!");
            }

            //创建一个 Feature Control Object
            if (null == m_chunkDataFeatureCtl)
            {
                // The 64-bit chunk handle goes through long into IntPtr.
                m_chunkDataFeatureCtl = new CGXFeatureControl(new IntPtr((long)m_pFrameData.pChunkDataHandle));
            }

            //返回
            return m_chunkDataFeatureCtl;
        }
    }
}
