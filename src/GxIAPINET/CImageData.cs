/*
 * Wraps one acquired camera frame and serves its header values, its raw bytes and images derived
 * from them: an 8-bit image, a three-channel 24-bit image, and an image improved by contrast,
 * gamma, lightness, sharpening and colour settings. Each derived image is written into an
 * unmanaged buffer that is allocated on first use and then reused. Remembered parameters decide
 * whether a call converts again or returns the buffer as it stands. One converter handle, created
 * in the constructor, is set to an output format, valid bits and, for Bayer data, an interpolation
 * type before each DxImageFormatConvert call. All conversions and Destroy hold m_objLocker, and
 * any pointer handed out becomes invalid once Destroy has freed the buffers.
 */
using System;
using System.Runtime.InteropServices;

namespace GxIAPINET
{
    internal partial class CImageData : IImageData
    {
        /// <summary>
        /// GX_VALID_BIT_LIST初始值
        /// 16位像素格式数据传输高bit优先，从最高bit开始，先传高位数据Pxx~Px8，再传低位数据Px7~P00
        /// </summary>
        private const int GX_VALID_BIT_LIST_INIT = -1;

        /// <summary>
        /// 图像帧数据
        /// </summary>
        private GX_FRAME_DATA m_pFrameData = default;

        /// <summary>
        /// 彩色相机raw数据转rgb所需参数值
        /// </summary>
        private IntPtr m_pConvertRGB24 = IntPtr.Zero;

        /// <summary>
        /// 彩色相机转raw8所需传参值（临时值）
        /// </summary>
        private IntPtr m_pConvertBit8Temp = IntPtr.Zero;

        /// <summary>
        /// 彩色与单色相机raw数据转raw8所需传参值
        /// </summary>
        private IntPtr m_pConvertBit8 = IntPtr.Zero;

        /// <summary>
        /// 图像处理后的rgb图像
        /// </summary>
        private IntPtr m_pProcessRGB24 = IntPtr.Zero;

        /// <summary>
        /// 彩色图像处理时颜色校正系数
        /// </summary>
        private IntPtr m_parrCC = IntPtr.Zero;

        /// <summary>
        /// 图像处理所需lut表
        /// </summary>
        private IntPtr m_pProLut = IntPtr.Zero;

        /// <summary>
        /// 图像处理所需lut表大小
        /// </summary>
        private ushort m_nLutLength = default;

        /// <summary>
        /// raw8数据转rgb24所需标志参数
        /// </summary>
        private GX_VALID_BIT_LIST m_emValidBits8 = (GX_VALID_BIT_LIST)GX_VALID_BIT_LIST_INIT;

        /// <summary>
        /// raw数据转rgb24所需标志参数
        /// </summary>
        private GX_VALID_BIT_LIST m_emValidBits24 = (GX_VALID_BIT_LIST)GX_VALID_BIT_LIST_INIT;

        /// <summary>
        /// raw数据转rgb24所需标志参数
        /// </summary>
        private GX_BAYER_CONVERT_TYPE_LIST m_emConvertType24 = (GX_BAYER_CONVERT_TYPE_LIST)GX_VALID_BIT_LIST_INIT;

        /// <summary>
        /// raw数据转rgb24所需标志参数
        /// </summary>
        private bool m_bFlip24 = false;

        /// <summary>
        /// 图像内存转换格式资源句柄
        /// </summary>
        private IntPtr m_hImgFormatConvert = IntPtr.Zero;

        /// <summary>
        /// rgb图像像素格式
        /// </summary>
        private GX_PIXEL_FORMAT_ENTRY m_emPixelFormatRGB24 = GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_UNDEFINED;

        /// <summary>
        /// raw8图像像素格式
        /// </summary>
        private GX_PIXEL_FORMAT_ENTRY m_emPixelFormatBit8 = GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_UNDEFINED;

        /// <summary>
        /// raw8图像像素格式(临时值)
        /// </summary>
        private GX_PIXEL_FORMAT_ENTRY m_emPixelFormatBit8Temp = GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_UNDEFINED;

        /// <summary>
        /// 对象操作互斥锁
        /// </summary>
        private object m_objLocker = new object();

        /// <summary>
        /// 图像处理参数(用于判断彩色图像参数是否相同)
        /// </summary>
        private CImageProcessConfig m_imageProcessConfig = default;

        /// <summary>
        /// 标记是否需要更新参数
        /// </summary>
        private bool m_bIsUpdateImgProcess = false;

        /// <summary>
        /// chunk data feature control object
        /// </summary>
        private CGXFeatureControl m_chunkDataFeatureCtl = default;

        /// <summary>
        /// 构造函数
        /// </summary>
        public CImageData(GX_FRAME_DATA stFrameData)
        {
            m_pFrameData = stFrameData;
            // The frame's own pixel format is kept as the source format that __ConvertToRGB24
            // passes to the size query and to the converter.
            m_emPixelFormatRGB24 = (GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat;
            // Both 8-bit cache formats start as undefined, so the first __ConvertToRaw8 on an
            // 8-bit frame finds a mismatch and copies the data.
            m_emPixelFormatBit8 = GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_UNDEFINED;
            m_emPixelFormatBit8Temp = GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_UNDEFINED;
            // This one handle is reused and reconfigured by every conversion this object makes,
            // and only Destroy releases it.
            ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertCreate(ref m_hImgFormatConvert), "DxImageFormatConvertCreate");
        }

        /// <summary>
        /// 析构函数
        /// </summary>
        ~CImageData()
        {
            // The finalizer goes through the same lock and the same zeroing, so running it after
            // an explicit Destroy frees nothing twice.
            Destroy();
        }

        /// <summary>
        /// Frees the image buffer from GetImage, the work buffers and the converter handle. Each
        /// pointer is zeroed as it is freed, so a second call (the finalizer's) does nothing.
        /// </summary>
        public override void Destroy()
        {
            lock (m_objLocker)
            {
                UtilsHelper.FreeHGlobal(ref m_pFrameData.pImgBuf);
                UtilsHelper.FreeHGlobal(ref m_pConvertRGB24);
                UtilsHelper.FreeHGlobal(ref m_pConvertBit8Temp);
                UtilsHelper.FreeHGlobal(ref m_pConvertBit8);
                UtilsHelper.FreeHGlobal(ref m_pProcessRGB24);
                UtilsHelper.FreeHGlobal(ref m_parrCC);
                UtilsHelper.FreeHGlobal(ref m_pProLut);
                // The converter handle is released only if it exists and is then cleared, matching
                // the zero-after-free rule used for the buffers above.
                if (IntPtr.Zero != m_hImgFormatConvert)
                {
                    DxImageProc.DxImageFormatConvertDestroy(m_hImgFormatConvert);
                    m_hImgFormatConvert = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// 获取图像状态
        /// </summary>
        /// <returns></returns>
        public override GX_FRAME_STATUS_LIST GetStatus()
        {
            return m_pFrameData.nStatus;
        }

        /// <summary>
        /// 获取图像的大小
        /// </summary>
        /// <returns></returns>
        public override ulong GetPayloadSize()
        {
            // nImgSize is the byte count of the raw payload as delivered, which for packed or
            // 16-bit formats is larger than width × height.
            return (ulong)m_pFrameData.nImgSize;
        }

        /// <summary>
        /// 获取图像属性：宽度
        /// </summary>
        public override ulong GetWidth()
        {
            return (ulong)m_pFrameData.nWidth;
        }

        /// <summary>
        /// 获取图像属性：高度
        /// </summary>
        public override ulong GetHeight()
        {
            return (ulong)m_pFrameData.nHeight;
        }

        /// <summary>
        /// 获取图像属性：像素格式
        /// </summary>
        public override GX_PIXEL_FORMAT_ENTRY GetPixelFormat()
        {
            return (GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat;
        }

        /// <summary>
        /// 获取图像属性：帧编号
        /// </summary>
        public override ulong GetFrameID()
        {
            return m_pFrameData.nFrameID;
        }

        /// <summary>
        /// 获取图像属性：时间戳
        /// </summary>
        public override ulong GetTimeStamp()
        {
            return m_pFrameData.nTimestamp;
        }

        /// <summary>
        /// 获取图像原始buffer
        /// </summary>
        public override IntPtr GetBuffer()
        {
            // The pointer still belongs to this object: Destroy frees it, so callers must not use
            // it after that or free it themselves.
            return m_pFrameData.pImgBuf;
        }

        public override void GetBuffer(byte[] pDstBuffer)
        {
            // Copies the whole raw payload (GetPayloadSize bytes), so the destination array must
            // hold at least that many: 307200 for 640 × 480 Mono8, twice that for Mono12.
            Marshal.Copy(m_pFrameData.pImgBuf, pDstBuffer, 0, m_pFrameData.nImgSize);
        }

        /// <summary>
        /// 转换成raw8 buffer
        /// </summary>
        public override IntPtr ConvertToRaw8(GX_VALID_BIT_LIST emValidBits)
        {
            // The valid-bit choice is checked against the frame's format before the lock is taken,
            // so an unsupported combination throws without touching any cached state.
            ImageHelper.CheckValidBit((GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat, emValidBits);

            lock (m_objLocker)
            {
                //判断算法所需参数是否发生变化，若有变化定义新buffer进行转换处理
                if (m_emValidBits8 != emValidBits)
                {
                    //调用私有方法处理，将当前像素格式转换为8bit像素格式
                    __ConvertToRaw8(ref m_pConvertBit8, ref m_emPixelFormatBit8, emValidBits);
                }
                // The valid bits are remembered only after __ConvertToRaw8 has returned; if it
                // throws, m_emValidBits8 keeps its old value and the next call tries again. It
                // starts at GX_VALID_BIT_LIST_INIT, so the first call with any other value
                // converts.
                m_emValidBits8 = emValidBits;
            }
            // The returned buffer is shared: a later call with different valid bits rewrites it in
            // place, and Destroy frees it.
            return m_pConvertBit8;
        }

        public override void ConvertToRaw8(GX_VALID_BIT_LIST emValidBits, byte[] pDstBuffer)
        {
            ImageHelper.CheckValidBit((GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat, emValidBits);

            lock (m_objLocker)
            {
                //判断算法所需参数是否发生变化，若有变化定义新buffer进行转换处理
                if (m_emValidBits8 != emValidBits)
                {
                    //调用私有方法处理，将当前像素格式转换为8bit像素格式
                    __ConvertToRaw8(ref m_pConvertBit8, ref m_emPixelFormatBit8, emValidBits);
                }

                //得到转换图像大小
                int nImageSize = m_pFrameData.nWidth * m_pFrameData.nHeight;
                // One byte per pixel is copied, so the array must hold width × height bytes, e.g.
                // 307200 for 640 × 480, or Marshal.Copy throws and the valid bits are not
                // recorded.
                Marshal.Copy(m_pConvertBit8, pDstBuffer, 0, nImageSize);

                // Recorded after the copy, so a failed copy leaves the next call to convert again.
                m_emValidBits8 = emValidBits;
            }
        }

        /// <summary>
        /// 转换成rgb24 buffer,彩色相机适用
        /// </summary>
        public override IntPtr ConvertToRGB24(GX_VALID_BIT_LIST emValidBits, GX_BAYER_CONVERT_TYPE_LIST emConvertType, bool bFlip)
        {
            // Validation happens before the lock, exactly as in the 8-bit overloads.
            ImageHelper.CheckValidBit((GX_PIXEL_FORMAT_ENTRY)(m_pFrameData.nPixelFormat), emValidBits);

            bool bIsParaSame = false;
            lock (m_objLocker)
            {
                // The comparison with the remembered parameters is made under the lock. Valid
                // bits, interpolation type and flip must all match for the cached RGB24 buffer to
                // be reused.
                bIsParaSame = m_emValidBits24 == emValidBits &&
                              m_emConvertType24 == emConvertType &&
                              m_bFlip24 == bFlip;
                //判断算法所需参数是否发生变化，传入不同值方便新老对象转换
                if (!bIsParaSame)
                {
                    //RGB24转换
                    __ConvertToRGB24(emValidBits, emConvertType, bFlip);
                }
                // All three values are stored only after __ConvertToRGB24 has returned without
                // throwing, so a failed conversion forces a retry with the same values next time.
                m_emValidBits24 = emValidBits;
                m_emConvertType24 = emConvertType;
                m_bFlip24 = bFlip;
            }

            // Every branch of __ConvertToRGB24 leaves BGR8-ordered bytes in this buffer, three per
            // pixel; it is rewritten in place whenever the parameters change.
            return m_pConvertRGB24;
        }

        public override void ConvertToRGB24(GX_VALID_BIT_LIST emValidBits, GX_BAYER_CONVERT_TYPE_LIST emConvertType, bool bFlip, byte[] pDstBuffer)
        {
            ImageHelper.CheckValidBit((GX_PIXEL_FORMAT_ENTRY)(m_pFrameData.nPixelFormat), emValidBits);

            bool bIsParaSame = false;
            lock (m_objLocker)
            {
                // As in the pointer overload, the parameters are compared under the lock.
                bIsParaSame = m_emValidBits24 == emValidBits &&
                              m_emConvertType24 == emConvertType &&
                              m_bFlip24 == bFlip;
                //判断算法所需参数是否发生变化，传入不同值方便新老对象转换
                if (!bIsParaSame)
                {
                    //RGB24转换
                    __ConvertToRGB24(emValidBits, emConvertType, bFlip);
                }
                m_emValidBits24 = emValidBits;
                m_emConvertType24 = emConvertType;
                m_bFlip24 = bFlip;

                //得到转换图像大小
                int nImageSize = m_pFrameData.nWidth * m_pFrameData.nHeight * 3;
                // Three bytes per pixel are copied, e.g. 640 × 480 × 3 = 921600, so a smaller
                // array makes Marshal.Copy throw.
                Marshal.Copy(m_pConvertRGB24, pDstBuffer, 0, nImageSize);
            }
        }

        /// <summary>
        /// 彩色与单色相机图像处理
        /// </summary>
        /// <param name="objCfg">图像处理配置类(CImageProcessConfig)</param>
        public override IntPtr ImageProcess(IImageProcessConfig objCfg)
        {
            GX_VALID_BIT_LIST emValidBits = (GX_VALID_BIT_LIST)GX_VALID_BIT_LIST_INIT;

            IntPtr pImgProcessRGB24 = IntPtr.Zero;

            // A null configuration is rejected before its valid bits are read.
            if (null == objCfg)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "NULL pointer dereferenced");
            }
            emValidBits = objCfg.GetValidBit();
            ImageHelper.CheckValidBit((GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat, emValidBits);
            // The concrete type is needed for the private processing helpers; any other
            // IImageProcessConfig implementation makes this cast throw InvalidCastException.
            CImageProcessConfig objCImageCfg = (CImageProcessConfig)objCfg;

            lock (m_objLocker)
            {
                //判断处理像素格式
                if (ImageHelper.GEV_IS_RGB((UInt32)m_pFrameData.nPixelFormat))
                {
                    __RGBImgProcess(ref objCImageCfg);
                    return m_pProcessRGB24;
                }
                else if (ImageHelper.GEV_IS_GRAY((UInt32)m_pFrameData.nPixelFormat))
                {
                    // Gray frames go through the mono path, which fills m_pProcessRGB24 with one
                    // byte per pixel despite the field's name.
                    __MonoProcess(objCImageCfg);
                    pImgProcessRGB24 = m_pProcessRGB24;
                }
                else
                {
                    //其余像素格式都按照彩色处理
                    __ColorProcess(objCImageCfg);
                    pImgProcessRGB24 = m_pProcessRGB24;
                }
            }

            // The pointer stays valid until Destroy; a later call with changed settings rewrites
            // the same buffer.
            return pImgProcessRGB24;
        }

        /// <summary>
        /// 获取用户私有数据
        /// </summary>
        public override IntPtr GetUserParam()
        {
            // The user parameter comes straight from the frame data and is not interpreted here.
            return m_pFrameData.pUserParam;
        }

        /// <summary>
        /// raw数据转换为raw8 buffer(私有方法)
        /// </summary>
        /// <param name= "pBufferBit8">用来接收raw8格式buffer地址</param>
        /// <param name= "emPixelFormat">用来接收raw8格式buffer的数据格式</param>
        /// <param name= "emValidBits">raw8转换时所需标志参数</param>
        private void __ConvertToRaw8(ref IntPtr pBufferBit8, ref GX_PIXEL_FORMAT_ENTRY emPixelFormat, GX_VALID_BIT_LIST emValidBits)
        {
            // A zero width or height gives a length of zero and is rejected before anything is
            // allocated.
            int nObjBufLen = (m_pFrameData.nWidth * m_pFrameData.nHeight);
            if (0 >= nObjBufLen)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, "Buffer length should not be zero");
            }
            // Three-channel formats cannot be reduced to 8 bits by this path, so they are refused
            // outright.
            if (ImageHelper.GEV_IS_RGB((UInt32)m_pFrameData.nPixelFormat))
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_CALL, "Invalid operation");
            }

            // The buffer is allocated once with width × height bytes and reused; the caller's
            // field, either m_pConvertBit8 or m_pConvertBit8Temp, then owns it until Destroy.
            if (IntPtr.Zero == pBufferBit8)
            {
                pBufferBit8 = Marshal.AllocHGlobal(nObjBufLen);

            }
            //图像像素格式
            if (ImageHelper.IsPixelFormat8(m_pFrameData.nPixelFormat))
            {
                //若缓存数据格式与当前格式不同则拷贝
                if ((GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat != emPixelFormat)
                {
                    //内存拷贝
                    UtilsHelper.Memcpy(m_pFrameData.pImgBuf, m_pFrameData.nImgSize, pBufferBit8, nObjBufLen);
                    // Recording the format means later calls, whatever valid bits they pass, skip
                    // the copy and return the same bytes.
                    emPixelFormat = (GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat;
                }
            }
            else
            {
                //将像素格式转换为输出图像支持的8bit像素格式中对应的非Packed格式
                GX_PIXEL_FORMAT_ENTRY emConvertPixelFormat = ImageHelper.GET_CONVERT_DEST_8BIT_PIXEL_FORMAT((GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat);
                //其余像素格式都需要转换
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetOutputPixelFormat(m_hImgFormatConvert, emConvertPixelFormat), "DxImageFormatConvertSetOutputPixelFormat");

                //获取当前图像像素格式数据所需要的buffer长度
                int nSrcbufferSize = 0;
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert, (GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat, (UInt32)m_pFrameData.nWidth, (UInt32)m_pFrameData.nHeight, ref nSrcbufferSize), "DxImageFormatConvertGetBufferSizeForConversion");

                //获取转换到8bit目标图像像素格式后的buffer长度
                int nDestbufferSize = 0;
                // The converter's own size for the 8-bit target is passed as the output capacity
                // of the width × height buffer allocated above.
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert, emConvertPixelFormat, (UInt32)m_pFrameData.nWidth, (UInt32)m_pFrameData.nHeight, ref nDestbufferSize), "DxImageFormatConvertGetBufferSizeForConversion");

                //设置像素格式转换时所需的有效位数
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetValidBits(m_hImgFormatConvert, emValidBits), "DxImageFormatConvertSetValidBits");

                //转换图像像素格式
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvert(m_hImgFormatConvert, m_pFrameData.pImgBuf, m_pFrameData.nImgSize, pBufferBit8, nDestbufferSize, (GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat, (uint)m_pFrameData.nWidth, (UInt32)m_pFrameData.nHeight, false), "DxImageFormatConvert");
                // Unlike the 8-bit copy above, this branch converts again on every call, because
                // nothing here compares against the stored format before converting.
                emPixelFormat = emConvertPixelFormat;
            }
        }

        /// <summary>
        /// 将图像数据转换为RGB数据（私有方法）
        /// </summary>
        /// <param name= "emValidBits">转换时所需标志参数</param>
        /// <param name= "emConvertType">RGB转换时所需标志参数</param>
        /// <param name= "bFlip">RGB转换时所需标志参数</param>
        private void __ConvertToRGB24(GX_VALID_BIT_LIST emValidBits, GX_BAYER_CONVERT_TYPE_LIST emConvertType, bool bFlip)
        {
            // nObjBufLen only guards against a zero image; the output needs three bytes per pixel,
            // e.g. 640 × 480 → 921600 bytes.
            int nObjBufLen = m_pFrameData.nWidth * m_pFrameData.nHeight;
            int nDesBufLen = m_pFrameData.nWidth * m_pFrameData.nHeight * 3;
            if (0 >= nObjBufLen)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, "Buffer length should not be zero");
            }
            // Allocated on the first RGB24 conversion only; later conversions with new parameters
            // overwrite the same buffer.
            if (IntPtr.Zero == m_pConvertRGB24)
            {
                m_pConvertRGB24 = Marshal.AllocHGlobal(nDesBufLen);
            }
            int nSrcbufferSize = 0;
            int nDestbufferSize = 0;

            // RGB8 and YUV sources are converted to BGR8, with the flip request handed to the
            // converter, so the interpolation type does not affect this branch.
            if (ImageHelper.GEV_IS_RGB8((UInt32)m_emPixelFormatRGB24) || ImageHelper.GEV_IS_YUV((UInt32)m_pFrameData.nPixelFormat))
            {
                //统一为BGR24
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetOutputPixelFormat(m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8), "DxImageFormatConvertSetOutputPixelFormat");

                //获取当前图像像素格式数据所需要的buffer长度
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert, m_emPixelFormatRGB24, (UInt32)m_pFrameData.nWidth, (UInt32)m_pFrameData.nHeight, ref nSrcbufferSize), "DxImageFormatConvertGetBufferSizeForConversion");

                //获取当前图像像素格式数据转换后的buffer长度
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8, (UInt32)m_pFrameData.nWidth, (UInt32)m_pFrameData.nHeight, ref nDestbufferSize), "DxImageFormatConvertGetBufferSizeForConversion");

                //设置像素格式转换时所需的有效位数
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetValidBits(m_hImgFormatConvert, emValidBits), "DxImageFormatConvertSetValidBits");

                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvert(m_hImgFormatConvert, m_pFrameData.pImgBuf, nSrcbufferSize, m_pConvertRGB24, nDestbufferSize, m_emPixelFormatRGB24, (UInt32)m_pFrameData.nWidth, (UInt32)m_pFrameData.nHeight, bFlip), "DxImageFormatConvert");

            }
            else if (ImageHelper.GEV_IS_BGR8((UInt32)m_emPixelFormatRGB24))
            {
                //调用内存拷贝方法
                UtilsHelper.Memcpy(m_pFrameData.pImgBuf, m_pFrameData.nImgSize, m_pConvertRGB24, nDesBufLen);
                // A BGR8 frame is already in the target layout, so it is only copied, and flipping
                // has to be done here in managed code because no converter call takes place.
                if (bFlip)
                {
                    //对图像进行翻转处理
                    __FlipImagebuffer(m_pConvertRGB24, 3);
                }
            }
            else
            {
                //获取当前图像像素格式数据所需要的buffer长度
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert, m_emPixelFormatRGB24, (UInt32)m_pFrameData.nWidth, (UInt32)m_pFrameData.nHeight, ref nSrcbufferSize), "DxImageFormatConvertGetBufferSizeForConversion");

                //获取当前图像像素格式数据转换后的buffer长度
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert,
                    GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_RGB8,
                    (UInt32)m_pFrameData.nWidth, (UInt32)m_pFrameData.nHeight, ref nDestbufferSize), "DxImageFormatConvertGetBufferSizeForConversion");

                //设置Bayer图像转换为RGB24格式（RGB8，BGR8）时的有效位数
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetValidBits(m_hImgFormatConvert, emValidBits), "DxImageFormatConvertSetValidBits");

                //设置转换类型
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetInterpolationType(m_hImgFormatConvert, emConvertType), "DxImageFormatConvertSetInterpolationType");

                // The output format is set after the valid bits and interpolation type but before
                // the conversion, because the converter applies whatever settings the handle holds
                // at the time of the call.
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetOutputPixelFormat(m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8), "DxImageFormatConvertSetOutputPixelFormat");

                // This demosaics the raw frame using the chosen interpolation and writes BGR8 into
                // m_pConvertRGB24, flipping rows when bFlip is true.
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvert(m_hImgFormatConvert, m_pFrameData.pImgBuf, nSrcbufferSize, m_pConvertRGB24, nDestbufferSize, m_emPixelFormatRGB24, (UInt32)m_pFrameData.nWidth, (UInt32)m_pFrameData.nHeight, bFlip), "DxImageFormatConvert");
            }
        }

        /// <summary>
        /// 彩色图像算法处理参数是否变化
        /// </summary>
        /// <param name= "objCfg">图像处理配置</param>
        private void __ColorProcess(CImageProcessConfig objCfg)
        {
            //判断算法所需参数是否发生变化，若有变化定义新buffer进行算法处理
            bool bIsParaSame = __IsCfgParamSame(objCfg);
            // When m_bIsUpdateImgProcess is set, processing runs even if the settings are
            // unchanged, and the flag is then cleared. The comparison above still runs first,
            // because on the very first call it stores the baseline configuration.
            if (m_bIsUpdateImgProcess)
            {
                __ColorImgProcess(objCfg);
                m_bIsUpdateImgProcess = false;
            }
            else
            {
                if (!bIsParaSame)
                {
                    __ColorImgProcess(objCfg);
                }
            }
        }

        /// <summary>
        /// 彩色图像处理
        /// </summary>
        /// <param name= "objCfg">图像处理配置</param>
        private void __ColorImgProcess(CImageProcessConfig objCfg)
        {
            // The struct is filled by __GetColorImgProcess; emValidBits only matters when the
            // input is not already 8-bit.
            COLOR_IMG_PROCESS stColorImgProcess = default(COLOR_IMG_PROCESS);
            GX_VALID_BIT_LIST emValidBits = (GX_VALID_BIT_LIST)GX_VALID_BIT_LIST_INIT;
            int nObjBufLen = m_pFrameData.nWidth * m_pFrameData.nHeight;
            int nDesBufLen = m_pFrameData.nWidth * m_pFrameData.nHeight * 3;
            if (0 >= nObjBufLen)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, "Buffer length should not be zero");
            }
            emValidBits = objCfg.GetValidBit();

            //获取彩色图像处理所需参数
            __GetColorImgProcess(ref objCfg, ref stColorImgProcess);

            // 创建rgb数据buffer
            if (IntPtr.Zero == m_pProcessRGB24)
            {
                // The colour path sizes this buffer at three bytes per pixel, e.g. 921600 for 640
                // × 480, and later colour calls reuse it.
                m_pProcessRGB24 = Marshal.AllocHGlobal(nDesBufLen);
            }

            //判断输入数据类型
            if (ImageHelper.IsPixelFormat8(m_pFrameData.nPixelFormat))
            {
                //图像处理
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxRaw8ImgProcess(m_pFrameData.pImgBuf, m_pProcessRGB24, (UInt32)m_pFrameData.nWidth, (UInt32)m_pFrameData.nHeight, ref stColorImgProcess), "DxRaw8ImgProcess");
            }
            else
            {
                // Non-8-bit raw data is first reduced to 8 bits into a separate temporary buffer
                // and format tracker, which leaves the buffer returned by ConvertToRaw8 untouched.
                __ConvertToRaw8(ref m_pConvertBit8Temp, ref m_emPixelFormatBit8Temp, emValidBits);

                //图像处理
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxRaw8ImgProcess(m_pConvertBit8Temp, m_pProcessRGB24, (UInt32)m_pFrameData.nWidth, (UInt32)m_pFrameData.nHeight, ref stColorImgProcess), "DxRaw8ImgProcess");
            }

            //保存处理参数用于判断对象是否发生更新
            m_imageProcessConfig.SetContrastParam(objCfg.GetContrastParam());
            // These records are what __IsCfgParamSame compares on the next call. They are written
            // only after DxRaw8ImgProcess succeeded, and m_imageProcessConfig is non-null here
            // because __IsCfgParamSame stored the first configuration before processing ran.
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
            m_imageProcessConfig.EnableColorCorrection(objCfg.IsColorCorrection());
        }

        /// <summary>
        /// 单色图像算法处理参数是否变化
        /// </summary>
        /// <param name= "objCfg">图像处理配置</param>
        private void __MonoProcess(CImageProcessConfig objCfg)
        {
            //判断算法所需参数是否发生变化，若有变化定义新buffer进行算法处理
            bool bIsParaSame = __IsCfgParamSame(objCfg);
            // Same rule as the colour path: a pending update flag forces processing once,
            // otherwise processing is skipped while the mono-relevant settings are unchanged.
            if (m_bIsUpdateImgProcess)
            {
                __MonoImgProcess(objCfg);
                m_bIsUpdateImgProcess = false;
            }
            else
            {
                if (!bIsParaSame)
                {
                    __MonoImgProcess(objCfg);
                }
            }
        }

        /// <summary>
        /// 单色图像处理
        /// </summary>
        /// <param name= "objCfg">图像处理配置</param>
        private void __MonoImgProcess(CImageProcessConfig objCfg)
        {
            // Only one output byte per pixel is produced here, so the buffer below is width ×
            // height bytes, e.g. 307200 for 640 × 480.
            MONO_IMG_PROCESS stMonoImgProcess = default(MONO_IMG_PROCESS);
            GX_VALID_BIT_LIST emValidBits = (GX_VALID_BIT_LIST)GX_VALID_BIT_LIST_INIT;
            int nObjBufLen = m_pFrameData.nWidth * m_pFrameData.nHeight;
            if (0 >= nObjBufLen)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, "Buffer length should not be zero");
            }
            emValidBits = objCfg.GetValidBit();

            //获取单色图像处理所需参数
            __GetMonoImgProcess(ref objCfg, ref stMonoImgProcess);

            // 创建处理后数据buffer
            if (IntPtr.Zero == m_pProcessRGB24)
            {
                // Allocated only if still null, so whichever processing path runs first on this
                // object fixes the buffer's size.
                m_pProcessRGB24 = Marshal.AllocHGlobal(nObjBufLen);
            }

            //判断输入数据类型
            if (ImageHelper.IsPixelFormat8(m_pFrameData.nPixelFormat))
            {
                //图像处理
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxMono8ImgProcess(m_pFrameData.pImgBuf, m_pProcessRGB24, (UInt32)m_pFrameData.nWidth, (UInt32)m_pFrameData.nHeight, ref stMonoImgProcess), "DxMono8ImgProcess");
            }
            else
            {
                // As in the colour path, wider gray data is reduced to 8 bits into the temporary
                // buffer using the configuration's valid bits.
                __ConvertToRaw8(ref m_pConvertBit8Temp, ref m_emPixelFormatBit8Temp, emValidBits);

                //图像处理
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxMono8ImgProcess(m_pConvertBit8Temp, m_pProcessRGB24, (UInt32)m_pFrameData.nWidth, (UInt32)m_pFrameData.nHeight, ref stMonoImgProcess), "DxMono8ImgProcess");
            }
            // The mono processing struct is given no flip setting, so a requested flip is applied
            // afterwards by reversing the row order of the 8-bit result.
            if (objCfg.IsConvertFlip())
            {
                __FlipImagebuffer(m_pProcessRGB24, 1);
            }
            //保存处理参数用于判断对象是否发生更新
            m_imageProcessConfig.SetContrastParam(objCfg.GetContrastParam());
            // Saturation, interpolation, denoise and colour correction are not recorded here,
            // matching the narrower comparison that gray frames get in __IsCfgParamSame.
            m_imageProcessConfig.SetGammaParam(objCfg.GetGammaParam());
            m_imageProcessConfig.SetLightnessParam(objCfg.GetLightnessParam());
            m_imageProcessConfig.SetSharpenParam(objCfg.GetSharpenParam());
            m_imageProcessConfig.SetValidBit(objCfg.GetValidBit());
            m_imageProcessConfig.EnableDefectivePixelCorrect(objCfg.IsDefectivePixelCorrect());
            m_imageProcessConfig.EnableConvertFlip(objCfg.IsConvertFlip());
            m_imageProcessConfig.EnableSharpen(objCfg.IsSharpen());
        }

        /// <summary>
        /// 图像处理参数是否变化
        /// </summary>
        /// <param name= "objCfg">图像处理配置</param>
        /// <returns>返回是否发生变化</returns>
        private bool __IsCfgParamSame(CImageProcessConfig objCfg)
        {
            // The first call has nothing to compare against, so it stores objCfg.Clone() as the
            // baseline and reports the settings as changed, which makes processing run.
            bool bIsParaSame = false;
            if (null == m_imageProcessConfig)
            {
                m_imageProcessConfig = objCfg.Clone();
                return bIsParaSame;
            }
            // Colour frames compare every setting. Gray frames compare only the contrast, gamma,
            // lightness, sharpening, valid-bit, defective-pixel and flip settings that mono
            // processing uses.
            if (!ImageHelper.GEV_IS_GRAY((UInt32)m_pFrameData.nPixelFormat))
            {
                bIsParaSame = m_imageProcessConfig.GetContrastParam() == objCfg.GetContrastParam() &&
                          m_imageProcessConfig.GetConvertType() == objCfg.GetConvertType() &&
                          m_imageProcessConfig.GetGammaParam() == objCfg.GetGammaParam() &&
                          m_imageProcessConfig.GetLightnessParam() == objCfg.GetLightnessParam() &&
                          m_imageProcessConfig.GetSaturationParam() == objCfg.GetSaturationParam() &&
                          m_imageProcessConfig.GetSharpenParam() == objCfg.GetSharpenParam() &&
                          m_imageProcessConfig.GetValidBit() == objCfg.GetValidBit() &&
                          m_imageProcessConfig.IsConvertFlip() == objCfg.IsConvertFlip() &&
                          m_imageProcessConfig.IsDefectivePixelCorrect() == objCfg.IsDefectivePixelCorrect() &&
                          m_imageProcessConfig.IsDenoise() == objCfg.IsDenoise() &&
                          m_imageProcessConfig.IsSharpen() == objCfg.IsSharpen() &&
                          m_imageProcessConfig.IsColorCorrection() == objCfg.IsColorCorrection();
            }
            else
            {
                bIsParaSame = m_imageProcessConfig.GetContrastParam() == objCfg.GetContrastParam() &&
                          m_imageProcessConfig.GetGammaParam() == objCfg.GetGammaParam() &&
                          m_imageProcessConfig.GetLightnessParam() == objCfg.GetLightnessParam() &&
                          m_imageProcessConfig.GetSharpenParam() == objCfg.GetSharpenParam() &&
                          m_imageProcessConfig.GetValidBit() == objCfg.GetValidBit() &&
                          m_imageProcessConfig.IsDefectivePixelCorrect() == objCfg.IsDefectivePixelCorrect() &&
                          m_imageProcessConfig.IsConvertFlip() == objCfg.IsConvertFlip() &&
                          m_imageProcessConfig.IsSharpen() == objCfg.IsSharpen();
            }
            // The result is true only when every compared setting matches; any single difference,
            // such as a flip toggle, triggers processing again.
            return bIsParaSame;
        }

        /// <summary>
        /// 组织彩色图像处理参数
        /// </summary>
        /// <param name="objCfg">传入的处理类</param>
        /// <param name="stColorImgProcess">彩色图像处理参数</param>
        private void __GetColorImgProcess(ref CImageProcessConfig objCfg, ref COLOR_IMG_PROCESS stColorImgProcess)
        {

            //转换图像使用的方法 0：邻近插值，1：双线性插值
            GX_BAYER_CONVERT_TYPE_LIST emConvertType = objCfg.GetConvertType();
            //Bayer格式
            GX_PIXEL_COLOR_FILTER emBayer = ImageHelper.GetPixelColorFilter((GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat);
            //创建所需lut表
            __GetLut(ref objCfg);
            //计算颜色矫正所需参数
            __CalcCCParam(ref objCfg);

            // __GetLut and __CalcCCParam take the buffer fields by ref and may replace them, so
            // their pointers and m_nLutLength are read into the struct only after both have run.
            // Each boolean becomes 0 or 1 through Convert.ToByte.
            stColorImgProcess.bAccelerate = Convert.ToByte(objCfg.IsAccelerate());
            stColorImgProcess.bDefectivePixelCorrect = Convert.ToByte(objCfg.IsDefectivePixelCorrect());
            stColorImgProcess.bDenoise = Convert.ToByte(objCfg.IsDenoise());
            stColorImgProcess.bFlip = Convert.ToByte(objCfg.IsConvertFlip());
            stColorImgProcess.bSharpness = Convert.ToByte(objCfg.IsSharpen());
            // The interpolation type from the configuration and the Bayer layout read from the
            // frame's pixel format tell the processing call how to demosaic.
            stColorImgProcess.cvType = emConvertType;
            stColorImgProcess.emLayOut = emBayer;
            stColorImgProcess.fSharpFactor = (float)objCfg.GetSharpenParam();
            stColorImgProcess.parrCC = m_parrCC;
            stColorImgProcess.nCCBufLength = 9 * 2;
            stColorImgProcess.pProLut = m_pProLut;
            stColorImgProcess.nLutLength = m_nLutLength;
        }

        /// <summary>
        /// 组织单色图像处理参数
        /// </summary>
        /// <param name="objCfg">传入的处理类</param>
        /// <param name="stMonoImgProcess">单色图像处理参数</param>
        private void __GetMonoImgProcess(ref CImageProcessConfig objCfg, ref MONO_IMG_PROCESS stMonoImgProcess)
        {

            //创建所需lut表
            __GetLut(ref objCfg);

            // As in the colour path, the LUT pointer and its length are read only after __GetLut
            // has filled them.
            stMonoImgProcess.bAccelerate = Convert.ToByte(objCfg.IsAccelerate());
            stMonoImgProcess.bDefectivePixelCorrect = Convert.ToByte(objCfg.IsDefectivePixelCorrect());
            stMonoImgProcess.bSharpness = Convert.ToByte(objCfg.IsSharpen());
            stMonoImgProcess.fSharpFactor = (float)objCfg.GetSharpenParam();
            stMonoImgProcess.nLutLength = m_nLutLength;
            stMonoImgProcess.pProLut = m_pProLut;
        }

        /// <summary>
        /// RGB图像处理
        /// </summary>
        /// <param name= "objCfg">图像处理配置</param>
        private void __RGBImgProcess(ref CImageProcessConfig objCfg)
        {

            // The channel order tells DxImageImprovmentEx how to read the input bytes: RGB for
            // RGB8 frames, BGR for everything else that reaches here.
            DX_RGB_CHANNEL_ORDER emRGBChannelOrder = DX_RGB_CHANNEL_ORDER.DX_ORDER_RGB;
            UInt32 nDesBufLen = (UInt32)(m_pFrameData.nWidth * m_pFrameData.nHeight * 3);

            //RGB格式
            bool bIsFormatRGB = ImageHelper.GEV_IS_RGB8((UInt32)m_pFrameData.nPixelFormat);
            if (bIsFormatRGB)
            {
                emRGBChannelOrder = DX_RGB_CHANNEL_ORDER.DX_ORDER_RGB;

            }
            else
            {
                emRGBChannelOrder = DX_RGB_CHANNEL_ORDER.DX_ORDER_BGR;
            }

            //校正lut表
            IntPtr pGammaLut = objCfg.GetGammatLut();
            IntPtr pContrastLut = objCfg.GetContrastLut();
            // Both lookup tables are required by DxImageImprovmentEx, so a missing one throws
            // before any buffer is allocated.
            if (IntPtr.Zero == pGammaLut || IntPtr.Zero == pContrastLut)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "{NULL pointer dereferenced pGammaLut}");
            }

            // 创建rgb数据buffer
            if (IntPtr.Zero == m_pProcessRGB24)
            {
                // Three bytes per pixel, e.g. 921600 for 640 × 480, allocated once and shared with
                // the other processing paths.
                m_pProcessRGB24 = Marshal.AllocHGlobal((int)nDesBufLen);
            }

            //图像处理
            if (ImageHelper.GEV_IS_BGR8((UInt32)m_pFrameData.nPixelFormat) || ImageHelper.GEV_IS_RGB8((UInt32)m_pFrameData.nPixelFormat))
            {
                // For RGB8 and BGR8 frames the improvement reads the raw frame directly and writes
                // the result into m_pProcessRGB24.
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageImprovmentEx(m_pFrameData.pImgBuf, m_pProcessRGB24, (UInt32)m_pFrameData.nWidth, (UInt32)m_pFrameData.nHeight, objCfg.GetColorCorrectionParam(), pContrastLut, pGammaLut, emRGBChannelOrder), "DxImageImprovmentEx");
            }

            nint pBufConvert = IntPtr.Zero;
            //数据量(包括BGR)
            int nSrcbufferSize = 0;
            int nDestbufferSize = 0;

            GX_PIXEL_FORMAT_ENTRY emPixelFormatEntry = (GX_PIXEL_FORMAT_ENTRY)m_pFrameData.nPixelFormat;
            // An RGB8 result is then converted to BGR8 from m_pProcessRGB24 into a temporary
            // buffer and copied back, so the returned image ends in BGR order and the flip is
            // applied by the converter.
            if (bIsFormatRGB)
            {
                //获取当前图像像素格式数据所需要的buffer长度
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert, emPixelFormatEntry, (UInt32)m_pFrameData.nWidth, (UInt32)m_pFrameData.nHeight, ref nSrcbufferSize), "DxImageFormatConvertGetBufferSizeForConversion");

                //统一为BGR24
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetOutputPixelFormat(m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8), "DxImageFormatConvertSetOutputPixelFormat");

                //设置像素格式转换时所需的有效位数
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetValidBits(m_hImgFormatConvert, objCfg.GetValidBit()), "DxImageFormatConvertSetValidBits");

                //获取当前图像像素格式数据转换后的buffer长度
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert,
                    GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8,
                (UInt32)m_pFrameData.nWidth, (UInt32)m_pFrameData.nHeight, ref nDestbufferSize), "DxImageFormatConvertGetBufferSizeForConversion");

                pBufConvert = Marshal.AllocHGlobal(nDestbufferSize);
                ErrorHelper.CheckPointer(pBufConvert);
                // The status is held rather than checked at once, so the temporary buffer is
                // copied and freed before a failure code can throw.
                int emStatus = DxImageProc.DxImageFormatConvert(m_hImgFormatConvert, m_pProcessRGB24, nSrcbufferSize, pBufConvert, nDestbufferSize,
                    emPixelFormatEntry, (UInt32)m_pFrameData.nWidth, (UInt32)m_pFrameData.nHeight, objCfg.IsConvertFlip());

                UtilsHelper.Memcpy(pBufConvert, nDestbufferSize, m_pProcessRGB24, nDesBufLen);
                Marshal.FreeHGlobal(pBufConvert);
                ErrorHelper.CheckDxErrorCode(emStatus, "DxImageFormatConvert");
            }
            else
            {
                // A BGR8 frame with flip requested has its improved image flipped in managed code
                // and returns early, skipping the conversion below.
                if (ImageHelper.GEV_IS_BGR8((UInt32)m_pFrameData.nPixelFormat) && objCfg.IsConvertFlip())
                {
                    __FlipImagebuffer(m_pProcessRGB24, 3);
                    return;
                }

                //获取当前图像像素格式数据所需要的buffer长度
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert, emPixelFormatEntry, (UInt32)m_pFrameData.nWidth, (UInt32)m_pFrameData.nHeight, ref nSrcbufferSize), "DxImageFormatConvertGetBufferSizeForConversion");

                //统一为BGR24
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetOutputPixelFormat(m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8), "DxImageFormatConvertSetOutputPixelFormat");

                //设置RGB图像bit有效位，保持和原始数据一致
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertSetValidBits(m_hImgFormatConvert, objCfg.GetValidBit()), "DxImageFormatConvertSetValidBits");

                //获取当前图像像素格式数据转换后的buffer长度
                int nRGBDestbufferSize = 0;
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxImageFormatConvertGetBufferSizeForConversion(m_hImgFormatConvert, GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8, (UInt32)m_pFrameData.nWidth, (UInt32)m_pFrameData.nHeight, ref nRGBDestbufferSize), "DxImageFormatConvertGetBufferSizeForConversion");
                // Every other frame reaching this point is first converted from the raw frame to
                // BGR8 in a temporary buffer, which is then improved into m_pProcessRGB24.
                IntPtr pConvertBuffer = Marshal.AllocHGlobal(nRGBDestbufferSize);
                ErrorHelper.CheckPointer(pConvertBuffer);
                int emConvertStatus = DxImageProc.DxImageFormatConvert(m_hImgFormatConvert, m_pFrameData.pImgBuf, nSrcbufferSize, pConvertBuffer, nRGBDestbufferSize,
                            emPixelFormatEntry, (UInt32)m_pFrameData.nWidth, (UInt32)m_pFrameData.nHeight, objCfg.IsConvertFlip());
                // On a failed conversion the temporary buffer is freed before the error check
                // throws, so the failure path frees it as well.
                if (emConvertStatus != (int)DX_STATUS.DX_OK)
                {
                    Marshal.FreeHGlobal(pConvertBuffer);
                    ErrorHelper.CheckDxErrorCode(emConvertStatus, "DxImageFormatConvert");
                }

                // The improvement status is likewise held until after the temporary buffer is
                // freed, then checked.
                int emStatus = DxImageProc.DxImageImprovmentEx(pConvertBuffer, m_pProcessRGB24, (UInt32)m_pFrameData.nWidth, (UInt32)m_pFrameData.nHeight,
                        objCfg.GetColorCorrectionParam(), pContrastLut, pGammaLut, emRGBChannelOrder);

                Marshal.FreeHGlobal(pConvertBuffer);
                ErrorHelper.CheckDxErrorCode(emStatus, "DxImageImprovmentEx");
            }
        }

        /// <summary>
        /// 翻转图像buffer数据
        /// </summary>
        /// <param name="pImageBuffer">图像buffer</param>
        /// <param name="channel">图像通道数</param>
        private void __FlipImagebuffer(IntPtr pImageBuffer, uint channel)
        {
            uint nImageWidth = (uint)m_pFrameData.nWidth;
            uint nImageHeight = (uint)m_pFrameData.nHeight;
            // The flip is vertical: whole rows swap places, so the row length is width × channel
            // bytes. channel is 1 for mono and 3 for BGR.
            uint nImageLen = nImageWidth * nImageHeight * channel;
            // Two full-size managed arrays are used, one holding the original rows and one
            // receiving them in reverse order, before the result is written back over the same
            // unmanaged buffer.
            Byte[] btImageBuffer = new byte[nImageLen];
            Byte[] btTempBuffer = new byte[nImageLen];
            Marshal.Copy(pImageBuffer, btTempBuffer, 0, (int)nImageLen);
            for (uint i = 0; i < nImageHeight; i++)
            {
                // Row i moves to row height − 1 − i. For 640 × 480 with 3 channels, row 0 (bytes
                // 0–1919) lands at offset 479 × 1920 = 919680.
                Buffer.BlockCopy(btTempBuffer, (int)(i * nImageWidth) * (int)channel, btImageBuffer, ((int)nImageHeight - (int)i - 1) * (int)nImageWidth * (int)channel, (int)(nImageWidth * channel));
            }
            Marshal.Copy(btImageBuffer, 0, pImageBuffer, (int)nImageLen);
        }

        /// <summary>
        /// Fills m_pProLut and m_nLutLength from the configuration's contrast, gamma and
        /// lightness.
        /// </summary>
        private void __GetLut(ref CImageProcessConfig objCfg)
        {
            // CalcLut writes through the two ref fields, so a new table replaces m_pProLut and its
            // length in one step.
            CImageProcessConfig.CalcLut(objCfg.GetContrastParam(), objCfg.GetGammaParam(), objCfg.GetLightnessParam(), ref m_pProLut, ref m_nLutLength);
        }

        /// <summary>
        /// Fills m_parrCC from the configuration's colour correction and saturation.
        /// </summary>
        private void __CalcCCParam(ref CImageProcessConfig objCfg)
        {
            // The coefficients land in m_parrCC, which Destroy frees along with the other buffers.
            objCfg.CalcCCParam(ref m_parrCC);
        }

        /// chunk data feature control object
        /// 获取chunk data控制对象
        public override IGXFeatureControl GetChunkDataFeatureControl()
        {
            // A zero handle means the frame carries no chunk data, so the call throws instead of
            // building a control on a null handle.
            if (m_pFrameData.pChunkDataHandle == 0)
            {
                //帧数据中不包含chunk数据，需要在设备打开之前将chunk的开关打开
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_NOT_IMPLEMENTED, "chunk data is not implemented!");
            }

            // The feature control is created on the first request and cached, so every later call
            // returns the same instance.
            if (null == m_chunkDataFeatureCtl)
            {
                m_chunkDataFeatureCtl = new CGXFeatureControl(new IntPtr((long)m_pFrameData.pChunkDataHandle));
            }
            return m_chunkDataFeatureCtl;
        }
    }
}
