/*
 * Holds the settings for converting and enhancing camera images, together with native buffers
 * derived from them. Those buffers are a gamma table, a contrast table, a combined
 * contrast-gamma-lightness table and an 18-byte colour-correction array, all allocated with
 * Marshal.AllocHGlobal and filled by DxImageProc calls. Range-checked setters store a parameter
 * and then rebuild just the buffers that depend on it, so the buffers stay in step with the stored
 * values. GetColorImgProcess and GetMonoImgProcess copy the flags and buffer pointers into structs
 * for the converter. Those pointers still belong to this object and are released by Destory, and
 * Clone builds a copy with its own buffers.
 */
using System;
using System.Runtime.InteropServices;

namespace GxIAPINET
{
    internal partial class CImageProcessConfig : IImageProcessConfig
    {
        private const UInt32 PF_XMMI64_INSTRUCTIONS_AVAILABLE = 10;

        /// <summary>
        /// Defaults restored by Reset and used by the field initialisers; saturation 64 is the
        /// midpoint of its 0 to 128 range.
        /// </summary>
        private const int CONTRAST_FACTOR_DEFAULT = 0;
        private const double GAMMA_FACTOR_DEFAULT = 1.0;
        private const int LIGHTNESS_FACTOR_DEFAULT = 0;
        private const int SATURATION_FACTOR_DEFAULT = 64;
        private const int GX_VALID_BIT_LIST_INIT = -1;
        private const double SHARP_FACTOR_DEFAULT = 0.1;

        /// <summary>
        /// Each setter accepts a value only when MIN &lt;= value &lt;= MAX. Otherwise it throws
        /// CGalaxyException with GX_STATUS_OUT_OF_RANGE before storing or rebuilding anything, so
        /// the previous value and tables remain.
        /// </summary>
        private const int CONTRAST_FACTOR_MIN = -50;
        private const double GAMMA_FACTOR_MIN = 0.1;
        private const int LIGHTNESS_FACTOR_MIN = -150;
        private const int SATURATION_FACTOR_MIN = 0;
        private const double SHARP_FACTOR_MIN = 0.1;

        private const int CONTRAST_FACTOR_MAX = 100;
        private const double GAMMA_FACTOR_MAX = 10.0;
        private const int LIGHTNESS_FACTOR_MAX = 150;
        private const int SATURATION_FACTOR_MAX = 128;
        private const double SHARP_FACTOR_MAX = 5.0;

        /// <summary>
        /// Bytes of the colour-correction array: a 3x3 matrix of Int16.
        /// </summary>
        private const byte CC_PARAM_LENGTH = 3 * 3 * 2;

        /// <summary>
        /// Builds an identity colour transform, then fills the gamma and contrast tables, the
        /// colour-correction parameters and the combined table, which CalcLut computes from the
        /// contrast, gamma and lightness parameters.
        /// </summary>
        public CImageProcessConfig(long i64ColorCorrectionParam)
        {
            // Camera colour-correction parameter; GetColorCorrectionParam hands it on only while
            // colour correction is enabled and returns 0 otherwise.
            m_nColorCorrectionParam = i64ColorCorrectionParam;
            // Identity 3x3 transform as the starting user matrix; it takes effect only once user
            // mode is enabled and the array is recomputed.
            m_stColorTransformFactor.fGain00 = 1.0f;
            m_stColorTransformFactor.fGain01 = 0.0f;
            m_stColorTransformFactor.fGain02 = 0.0f;
            m_stColorTransformFactor.fGain10 = 0.0f;
            m_stColorTransformFactor.fGain11 = 1.0f;
            m_stColorTransformFactor.fGain12 = 0.0f;
            m_stColorTransformFactor.fGain20 = 0.0f;
            m_stColorTransformFactor.fGain21 = 0.0f;
            m_stColorTransformFactor.fGain22 = 1.0f;
            
            // __GetLut computes the combined table from the parameters, not from these two tables.
            __SetGammaLut();
            __SetContrastLut();
            // Here user mode is off and colour correction on, so the array is built from the
            // camera parameter and the default saturation 64.
            __CalcCCParam();
            __GetLut();
        }

        // 设置图像有效数据位
        public override void SetValidBit(GX_VALID_BIT_LIST emValidBits)
        {
            m_emValidBits = emValidBits;
        }

        // 启用坏点校正
        public override void EnableDefectivePixelCorrect(bool bEnable)
        {
            m_bDefectivePixelCorrect = bEnable;
        }

        // 启用锐化
        public override void EnableSharpen(bool bEnable)
        {
            m_bSharpness = bEnable;
        }

        // 设置锐化系数
        public override void SetSharpenParam(double dParam)
        {
            if (dParam >= SHARP_FACTOR_MIN && dParam <= SHARP_FACTOR_MAX)
            {
                // Only stored; GetColorImgProcess and GetMonoImgProcess read it later as a float,
                // so no table is rebuilt.
                m_dSharpFactor = dParam;
            }
            else
            {
                throw new CGalaxyException((Int32)(GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE),
                    String.Format("SharpFactor Range is {0}~{1}", SHARP_FACTOR_MIN, SHARP_FACTOR_MAX));
            }
        }

        // 设置对比度
        public override void SetContrastParam(int nParam)
        {
            if (nParam >= CONTRAST_FACTOR_MIN && nParam <= CONTRAST_FACTOR_MAX)
            {
                m_nContrastFactor = nParam;
            }
            else
            {
                throw new CGalaxyException((Int32)(GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE),
                    String.Format("ContrastFactor Range is {0}~{1}", CONTRAST_FACTOR_MIN, CONTRAST_FACTOR_MAX));
            }
            // Both the contrast table and the combined table depend on the contrast parameter.
            __SetContrastLut();
            __GetLut();
        }

        //设置Gamma系数
        public override void SetGammaParam(double dParam)
        {
            if (dParam >= GAMMA_FACTOR_MIN && dParam <= GAMMA_FACTOR_MAX)
            {
                m_dGammaFactor = dParam;
            }
            else
            {
                throw new CGalaxyException((Int32)(GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE),
                    String.Format("GammaFactor Range is {0}~{1}", GAMMA_FACTOR_MIN, GAMMA_FACTOR_MAX));
            }
            // Both the gamma table and the combined table depend on the gamma parameter.
            __SetGammaLut();
            __GetLut();
        }

        //设置亮度系数
        public override void SetLightnessParam(int nParam)
        {
            if (nParam >= LIGHTNESS_FACTOR_MIN && nParam <= LIGHTNESS_FACTOR_MAX)
            {
                m_nLightnessFactor = nParam;
            }
            else
            {
                throw new CGalaxyException((Int32)(GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE),
                   String.Format("LightnessFactor Range is {0}~{1}", LIGHTNESS_FACTOR_MIN, LIGHTNESS_FACTOR_MAX));
            }
            // Lightness has no table of its own, so only the combined table is rebuilt.
            __GetLut();
        }

        // 开启降噪功能
        public override void EnableDenoise(bool bEnable)
        {
            m_bDenoise = bEnable;
        }

        //开启颜色校正
        public override void EnableColorCorrection(bool bEnable)
        {
            m_bIsColorCorrection = bEnable;
            // Recomputed because, outside user mode, the array is built from
            // GetColorCorrectionParam, which yields 0 when correction is disabled. In user mode
            // this flag does not change the array.
            __CalcCCParam();
        }

        //是否开启颜色校正
        public override bool IsColorCorrection()
        {
            return m_bIsColorCorrection;
        }

        //设置饱和度系数
        public override void SetSaturationParam(int nParam)
        {
            if (nParam >= SATURATION_FACTOR_MIN && nParam <= SATURATION_FACTOR_MAX)
            {
                m_nSaturationFactor = nParam;
            }
            else
            {
                throw new CGalaxyException((Int32)(GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE),
                    String.Format("SaturationFactor Range is {0}~{1}", SATURATION_FACTOR_MIN, SATURATION_FACTOR_MAX));
            }
            // Saturation is cast to short (0 to 128 fits) and feeds both the camera-parameter and
            // the user-matrix calculations, so the array is recomputed in whichever mode is
            // active.
            __CalcCCParam();
        }

        // 设置图像转换的算法类型
        public override void SetConvertType(GX_BAYER_CONVERT_TYPE_LIST emConvertType)
        {
            m_emConvertType = emConvertType;
        }

        // 设置是否对转换后的数据做镜像处理，true为开启镜像，false为关闭镜像
        public override void EnableConvertFlip(bool bFlip)
        {
            m_bFlip = bFlip;
        }

        // 获取PC是否支持加速
        private bool GetSSSE3Support()
        {
            bool bSSSE3Support = false;
            // On Windows and macOS (which has no /proc/cpuinfo) the runtime reports SSSE3 directly;
            // on Linux the code searches /proc/cpuinfo for the text "ssse3".
            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows) ||
                System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX))
            {
                bSSSE3Support = System.Runtime.Intrinsics.X86.Ssse3.IsSupported;
            }
            else if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Linux))
            {
                // Reads the whole file and does a plain substring match; an exception from reading
                // it propagates out of EnableAccelerate.
                bSSSE3Support = System.IO.File.ReadAllText("/proc/cpuinfo").Contains("ssse3");
            }
            else
            {
                bSSSE3Support = false;
            }
            return bSSSE3Support;
        }

        //启用加速，PC支持后才可以开启
        //PC判断是否支持加速
        public override void EnableAccelerate(bool bAccelerate)
        {
            // Turning acceleration off skips the CPU check through short-circuiting. Turning it on
            // without SSSE3 throws GX_STATUS_INVALID_CALL and leaves the flag unchanged.
            if (bAccelerate && !GetSSSE3Support())
            {
                throw new CGalaxyException((Int32)(GX_STATUS_LIST.GX_STATUS_INVALID_CALL),
                    String.Format("The PC's CPU does not support accelerating."));
            }
            m_bEnableAccelerate = bAccelerate;
        }

        // 获取图像有效数据位
        public override GX_VALID_BIT_LIST GetValidBit()
        {
            return m_emValidBits;
        }

        // 判断是否已启用坏点校正
        public override bool IsDefectivePixelCorrect()
        {
            return m_bDefectivePixelCorrect;
        }

        // 判断是否已启用锐化
        public override bool IsSharpen()
        {
            return m_bSharpness;
        }

        // 判断是否已启用加速
        public override bool IsAccelerate()
        {
            return m_bEnableAccelerate;
        }

        // 获取锐化系数
        public override double GetSharpenParam()
        {
            return m_dSharpFactor;
        }

        // 获取对比度
        public override int GetContrastParam()
        {
            return m_nContrastFactor;
        }

        // 获取Gamma系数
        public override double GetGammaParam()
        {
            return m_dGammaFactor;
        }

        // 获取亮度系数
        public override int GetLightnessParam()
        {
            return m_nLightnessFactor;
        }

        // 判断是否已启用降噪功能
        public override bool IsDenoise()
        {
            return m_bDenoise;
        }

        // 获取饱和度系数
        public override int GetSaturationParam()
        {
            return m_nSaturationFactor;
        }

        // 获取图像转换的算法类型
        public override GX_BAYER_CONVERT_TYPE_LIST GetConvertType()
        {
            return m_emConvertType;
        }

        // 是否开启图像转换后数据反转
        public override bool IsConvertFlip()
        {
            return m_bFlip;
        }
        /// <summary>
        /// Restores the parameters and flags to their defaults, except the acceleration flag, the
        /// colour-filter flag and the camera colour-correction parameter, which keep their values.
        /// It then rebuilds all four native buffers.
        /// </summary>
        public override void Reset()
        {
            m_emValidBits = GX_VALID_BIT_LIST.GX_BIT_0_7;
            m_bDefectivePixelCorrect = false;
            m_bDenoise = false;
            m_bSharpness = false;
            m_bFlip = false;
            // User mode is cleared before the rebuild below, so the array is computed from the
            // camera parameter.
            m_bIsColorCorrection = true;
            m_bIsUserSetMode = false;
            m_dSharpFactor = SHARP_FACTOR_DEFAULT;
            m_emConvertType = GX_BAYER_CONVERT_TYPE_LIST.GX_RAW2RGB_NEIGHBOUR;
            m_nContrastFactor = CONTRAST_FACTOR_DEFAULT;
            m_dGammaFactor = GAMMA_FACTOR_DEFAULT;
            m_nLightnessFactor = LIGHTNESS_FACTOR_DEFAULT;
            m_nSaturationFactor = SATURATION_FACTOR_DEFAULT;
            m_stColorTransformFactor.fGain00 = 1.0f;
            m_stColorTransformFactor.fGain01 = 0.0f;
            m_stColorTransformFactor.fGain02 = 0.0f;
            m_stColorTransformFactor.fGain10 = 0.0f;
            m_stColorTransformFactor.fGain11 = 1.0f;
            m_stColorTransformFactor.fGain12 = 0.0f;
            m_stColorTransformFactor.fGain20 = 0.0f;
            m_stColorTransformFactor.fGain21 = 0.0f;
            m_stColorTransformFactor.fGain22 = 1.0f;

            // Buffers still allocated are refilled in place; after Destory they are allocated
            // again.
            __SetGammaLut();
            __SetContrastLut();
            __CalcCCParam();
            __GetLut();
        }

        /// <summary>
        /// Frees the tables and the colour-correction array; a later setter builds them again.
        /// </summary>
        public override void Destory()
        {
            UtilsHelper.FreeHGlobal(ref m_pGammaLut);
            UtilsHelper.FreeHGlobal(ref m_pContrastLut);
            UtilsHelper.FreeHGlobal(ref m_parrCC);
            UtilsHelper.FreeHGlobal(ref m_pProLut);
            // With the length at zero, structs built afterwards carry a zero pointer and zero
            // length for the combined table.
            m_nLutLength = 0;
        }

        public bool IsColorFilter()
        {
            return m_bColorFilter;
        }

        public Int64 GetColorCorrectionParam()
        {
            // Returning 0 here is how disabling colour correction reaches the native calculation
            // in CalcCCParam.
            if (m_bIsColorCorrection)
            {
                return m_nColorCorrectionParam;
            }
            return 0;
        }

        /// <summary>
        /// 是否是自定义颜色校正参数模式
        /// </summary>
        public override bool IsUserSetCCParam()
        {
            return m_bIsUserSetMode;
        }

        /// <summary>
        /// 开启自定义颜色校正参数模式
        /// </summary>
        /// <param name="bIsUserMode">是否开启</param>
        public override void EnableUserSetCCParam(bool bIsUserMode)
        {
            // Only the flag changes. The array keeps the previous mode's values until
            // SetUserCCParam, SetSaturationParam, EnableColorCorrection or Reset recomputes it.
            m_bIsUserSetMode = bIsUserMode;
        }

        /// <summary>
        /// 设置用户设置模式下的颜色校正参数
        /// </summary>
        /// <param name="stColorTransformFactor">颜色校正参数</param>
        public override void SetUserCCParam(COLOR_TRANSFORM_FACTOR stColorTransformFactor)
        {
            // The struct is copied by value, so later changes to the caller's variable do not
            // reach this object. The array is recomputed in whichever mode is currently set.
            m_stColorTransformFactor = stColorTransformFactor;
            __CalcCCParam();
        }

        /// <summary>
        /// 获取用户设置模式下的颜色校正参数
        /// </summary>
        public override COLOR_TRANSFORM_FACTOR GetUserCCParam()
        {
            return m_stColorTransformFactor;
        }

        public IntPtr GetGammatLut()
        {
            // Returns the instance buffer itself, not a copy; it is IntPtr.Zero after Destory.
            return m_pGammaLut;
        }

        public IntPtr GetContrastLut()
        {
            return m_pContrastLut;
        }

        //获取一个彩色图像处理结构
        public COLOR_IMG_PROCESS GetColorImgProcess(GX_PIXEL_COLOR_FILTER emLayOut)
        {
            COLOR_IMG_PROCESS stColorImg = new COLOR_IMG_PROCESS();
            // Convert.ToByte turns each bool into 1 or 0 for the native struct.
            stColorImg.bAccelerate = Convert.ToByte(IsAccelerate());
            stColorImg.bDefectivePixelCorrect = Convert.ToByte(IsDefectivePixelCorrect());
            stColorImg.bDenoise = Convert.ToByte(IsDenoise());
            stColorImg.bFlip = Convert.ToByte(IsConvertFlip());
            stColorImg.bSharpness = Convert.ToByte(IsSharpen());
            stColorImg.cvType = m_emConvertType;
            stColorImg.emLayOut = emLayOut;
            // Sharpen factor narrowed from double to float; its range of 0.1 to 5.0 fits.
            stColorImg.fSharpFactor = (float)GetSharpenParam();
            // 18, the byte size of the 3x3 Int16 array.
            stColorImg.nCCBufLength = CC_PARAM_LENGTH;
            stColorImg.nLutLength = m_nLutLength;
            // Pointers are shared, not copied: the struct refers to this object's buffers, which
            // stay valid until Destory, and later setter calls refill the same memory.
            stColorImg.parrCC = m_parrCC;
            stColorImg.pProLut = m_pProLut;
            return stColorImg;
        }

        //获取一个黑白图像处理结构
        public MONO_IMG_PROCESS GetMonoImgProcess()
        {
            // The mono struct carries no colour-correction array, denoise, flip or convert type;
            // only the combined table, acceleration, defect correction and sharpen settings are
            // passed.
            MONO_IMG_PROCESS stMonoImg = new MONO_IMG_PROCESS();
            stMonoImg.bAccelerate = Convert.ToByte(IsAccelerate());
            stMonoImg.bDefectivePixelCorrect = Convert.ToByte(IsDefectivePixelCorrect());
            stMonoImg.bSharpness = Convert.ToByte(IsSharpen());
            stMonoImg.fSharpFactor = (float)GetSharpenParam();
            stMonoImg.nLutLength = m_nLutLength;
            stMonoImg.pProLut = m_pProLut;
            return stMonoImg;
        }

        //获取互斥访问资源
        public object GetMutex()
        {
            return m_lock;
        }

        public CImageProcessConfig Clone()
        {
            // Contrast, gamma, lightness, saturation and the transform go through setters so the
            // copy rebuilds its own tables from the copied values.
            CImageProcessConfig objConfig = new CImageProcessConfig(m_nColorCorrectionParam);
            //新拷贝一份图像处理配置
            objConfig.SetContrastParam(this.m_nContrastFactor);
            objConfig.SetGammaParam(this.m_dGammaFactor);
            objConfig.SetLightnessParam(this.m_nLightnessFactor);
            objConfig.SetSaturationParam(this.m_nSaturationFactor);
            objConfig.SetUserCCParam(this.m_stColorTransformFactor);

            // The remaining fields have no dependent buffer and are assigned directly. The copy
            // owns separate native buffers, so destroying one object leaves the other's intact.
            objConfig.m_emValidBits = this.m_emValidBits;
            objConfig.m_bDefectivePixelCorrect = this.m_bDefectivePixelCorrect;
            objConfig.m_bSharpness = this.m_bSharpness;
            objConfig.m_dSharpFactor = this.m_dSharpFactor;
            objConfig.m_bFlip = this.m_bFlip;
            objConfig.m_bEnableAccelerate = this.m_bEnableAccelerate;
            objConfig.m_nColorCorrectionParam = this.m_nColorCorrectionParam;
            objConfig.m_bDenoise = this.m_bDenoise;
            objConfig.m_bIsColorCorrection = this.m_bIsColorCorrection;
            objConfig.m_bIsUserSetMode = this.m_bIsUserSetMode;
            objConfig.m_emConvertType = this.m_emConvertType;
            objConfig.m_bColorFilter = this.m_bColorFilter;
            return objConfig;
        }
        /// <summary>
        /// Builds the combined contrast, gamma and lightness table into pLut, allocating it on
        /// first use.
        /// </summary>
        public static void CalcLut(int nContrast, double dGamma, int nLightness, ref IntPtr pLut, ref UInt16 nLutLength)
        {
            UInt32 nLength = 0;
            // The first call passes IntPtr.Zero to learn the required size in nLength; the second
            // call fills the buffer.
            ErrorHelper.CheckDxErrorCode(DxImageProc.DxCalcCameraLutBuffer(nContrast, dGamma, nLightness, IntPtr.Zero, ref nLength), "DxCalcCameraLutBuffer");
            // An existing buffer is reused as is, so the pointer stays the same across
            // recalculations.
            if (IntPtr.Zero == pLut)
            {
                pLut = Marshal.AllocHGlobal((int)nLength);
            }
            ErrorHelper.CheckDxErrorCode(DxImageProc.DxCalcCameraLutBuffer(nContrast, dGamma, nLightness, pLut, ref nLength), "DxCalcCameraLutBuffer");
            nLutLength = (UInt16)nLength;
        }

        /// <summary>
        /// Fills parrCC (3x3 Int16, allocated on first use) from the user matrix in user mode,
        /// otherwise from the camera parameter, and from the saturation.
        /// </summary>
        public void CalcCCParam(ref IntPtr parrCC)
        {
            // Allocated once with CC_PARAM_LENGTH bytes; later calls overwrite the same block.
            if (IntPtr.Zero == parrCC)
            {
                parrCC = Marshal.AllocHGlobal(CC_PARAM_LENGTH);
            }
            if (m_bIsUserSetMode)
            {
                // In user mode the camera parameter and the colour-correction flag are ignored;
                // the user matrix and the saturation alone determine the array.
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxCalcUserSetCCParam(ref m_stColorTransformFactor, (short)m_nSaturationFactor, parrCC, CC_PARAM_LENGTH), "DxCalcUserSetCCParam");
            }
            else
            {
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxCalcCCParam(GetColorCorrectionParam(), (short)m_nSaturationFactor, parrCC, CC_PARAM_LENGTH), "DxCalcCCParam");
            }
        }

        /// <summary>
        /// Same two-step size query and fill as CalcLut, storing the gamma table in m_pGammaLut,
        /// which GetGammatLut returns.
        /// </summary>
        private void __SetGammaLut()
        {
            int nLength = 0;
            ErrorHelper.CheckDxErrorCode(DxImageProc.DxGetGammatLut(m_dGammaFactor, IntPtr.Zero, ref nLength), "DxGetGammatLut");
            if (IntPtr.Zero == m_pGammaLut)
            {
                m_pGammaLut = Marshal.AllocHGlobal(nLength);
            }
            ErrorHelper.CheckDxErrorCode(DxImageProc.DxGetGammatLut(m_dGammaFactor, m_pGammaLut, ref nLength), "DxGetGammatLut");
        }

        /// <summary>
        /// Contrast counterpart of __SetGammaLut, filling m_pContrastLut for GetContrastLut.
        /// </summary>
        private void __SetContrastLut()
        {
            int nLength = 0;
            ErrorHelper.CheckDxErrorCode(DxImageProc.DxGetContrastLut(m_nContrastFactor, IntPtr.Zero, ref nLength), "DxGetContrastLut");
            if (IntPtr.Zero == m_pContrastLut)
            {
                m_pContrastLut = Marshal.AllocHGlobal(nLength);
            }
            ErrorHelper.CheckDxErrorCode(DxImageProc.DxGetContrastLut(m_nContrastFactor, m_pContrastLut, ref nLength), "DxGetContrastLut");
        }

        private void __CalcCCParam()
        {
            CalcCCParam(ref m_parrCC);
        }

        private void __GetLut()
        {
            // Rebuilds the combined table from the three stored parameters into the instance
            // buffer and records its length.
            CalcLut(m_nContrastFactor, m_dGammaFactor, m_nLightnessFactor, ref m_pProLut, ref m_nLutLength);
        }

        /// <summary>
        /// Lock object handed out by GetMutex to callers that serialise use of this configuration.
        /// </summary>
        private object m_lock = new object();

        /// <summary>
        /// Field initialisers run before the constructor body, so the tables built there use these
        /// defaults.
        /// </summary>
        private int m_nContrastFactor = CONTRAST_FACTOR_DEFAULT;
        private double m_dGammaFactor = GAMMA_FACTOR_DEFAULT;
        private int m_nLightnessFactor = LIGHTNESS_FACTOR_DEFAULT;
        private int m_nSaturationFactor = SATURATION_FACTOR_DEFAULT;
        //图像处理相关参数结构体
        private GX_VALID_BIT_LIST m_emValidBits;
        private Boolean m_bDefectivePixelCorrect;
        //锐化标位
        private Boolean m_bSharpness;
        //锐化参数
        private double m_dSharpFactor = SHARP_FACTOR_DEFAULT;
        //镜像标志位
        private Boolean m_bFlip;
        private Boolean m_bEnableAccelerate;
        //颜色校正参数
        private Int64 m_nColorCorrectionParam = 0;
        private Boolean m_bDenoise;
        /// <summary>
        /// Colour correction starts enabled; Reset sets it back to true.
        /// </summary>
        private Boolean m_bIsColorCorrection = true;

        private Boolean m_bIsUserSetMode = false;
        /// <summary>
        /// Native buffers owned by this object; IntPtr.Zero means not yet allocated or already
        /// freed by Destory.
        /// </summary>
        private IntPtr m_pGammaLut = IntPtr.Zero;
        private IntPtr m_pContrastLut = IntPtr.Zero;

        //从Image Format Convert库导出的结构体
        private GX_BAYER_CONVERT_TYPE_LIST m_emConvertType;      ///< Bayer图像转换算法。
        private COLOR_TRANSFORM_FACTOR m_stColorTransformFactor; ///< 彩色图像颜色传递系数。
        private IntPtr m_parrCC = IntPtr.Zero;                   ///< OptimizeSTD参数数组。
        private UInt16 m_nLutLength;                             ///< 查找表的长度。
        private IntPtr m_pProLut = IntPtr.Zero;                  ///< 对比度与亮度+伽玛的组合Lut。
        private Boolean m_bColorFilter;                          ///< 像素排列方式是否为Color Filter。
    }
}
