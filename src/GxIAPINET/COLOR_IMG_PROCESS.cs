/*
 * Carries the settings for a native raw-to-RGB conversion in declaration order. It holds byte
 * enable flags, a colour-correction array and a lookup table passed as pointer plus length, the
 * interpolation quality, the Bayer layout and an inversion flag.
 */
using System;
using System.Runtime.InteropServices;

namespace GxIAPINET
{
    /// <summary>
    /// Raw8转RGB24位图转换算法结构体
    /// </summary>
    internal struct COLOR_IMG_PROCESS
    {
        public Byte bDefectivePixelCorrect;		//>< 坏点修正使能
        public Byte bDenoise;					//>< 图像去噪使能
        public Byte bSharpness;					//>< 图像锐化使能
        public Byte bAccelerate;				//>< 图像加速使能
        public IntPtr parrCC;							//>< 颜色校正数组指针
        public Byte nCCBufLength;						//>< 颜色校正数组长度
        public float fSharpFactor;							//>< 锐化系数[0.1,2]
        public IntPtr pProLut;							//>< 自定义Lut表
        public UInt16 nLutLength;							//>< 自定义Lut表长度
        public GX_BAYER_CONVERT_TYPE_LIST cvType;    //!< raw转RGB算法的质量选项，缺省时默认为RAW8转RGB算法质量最好（除非有性能问题，一般不应该选择速度快的）
        public GX_PIXEL_COLOR_FILTER emLayOut;			//>< 图像Bayer模式
        public Byte bFlip;					//>< 图像反色处理使能,0无反色处理，1反色处理
        /// <summary>
        /// These 32 bytes are marshalled inline at the end of the native record, so they count
        /// toward its size.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public Byte[] reserved;						//>< 预留长度
    };
}
