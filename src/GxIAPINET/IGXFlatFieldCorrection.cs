using System;

namespace GxIAPINET
{
    /// <summary>
    /// Contract for flat-field correction of raw images; callers size a buffer with
    /// GetCoefficientsSize, fill it with Calculate, then pass it to FlatFieldCorrection.
    /// </summary>
    public abstract class IGXFlatFieldCorrection
    {
        /// <summary>
        /// Protected so only derived types can construct an instance.
        /// </summary>
        protected IGXFlatFieldCorrection() { }
        /// <summary>
        /// 设置参与计算平场校正系数的帧数
        /// </summary>
        /// <param name="nFFCFrameCount">参与计算平场校正系数的帧数</param>
        public abstract void SetFrameCount(ushort nFFCFrameCount);

        /// <summary>
        /// 获取平场校正系数内存大小(字节)
        /// </summary>
        /// <param name="pstFFCParam">参与计算平场校正系数的参数结构体</param>
        /// <returns>内存大小(字节)</returns>
        public abstract int GetCoefficientsSize(ref GX_FLAT_FIELD_CORRECTION_PARAMETER pstFFCParam);

        /// <summary>
        /// 计算平场校正系数
        /// </summary>
        /// <param name="pstFFCParam">参与计算平场校正系数的参数结构体</param>
        /// <param name="pFFCCoefficients">计算出来的平场校正系数存储地址,建议调用GetCoefficientsSize获取坎存大小后再申请</param>
        /// <param name="pnFFCCoefficientsSize">计算出来的平场校正系数存储地址大小</param>
        public abstract void Calculate(ref GX_FLAT_FIELD_CORRECTION_PARAMETER pstFFCParam, IntPtr pFFCCoefficients, ref int pnFFCCoefficientsSize);

        /// <summary>
        /// 对图像做平场校正
        /// </summary>
        /// <param name="pSrcBuffer">待处理的原始raw8图像数据指针,使用前需申请内存</param>
        /// <param name="pDstBuffer">经过处理的校正后的raw8图像数据指针,使用前需申请内存</param>
        /// <param name="nActualBits">pSrcbuffer对应的实际有效位数</param>
        /// <param name="ui64SrcWidth">待处理的图像宽度</param>
        /// <param name="ui64SrcHeight">待处理的图像高度</param>
        /// <param name="pFFCCoefficients">经过Calculate方法计算出来的平场校正系数</param>
        /// <param name="pnFFCCoefficientsSize">平场校正系数内存大小(字节)</param>
        public abstract void FlatFieldCorrection(IntPtr pSrcBuffer, IntPtr pDstBuffer, GX_ACTUAL_BITS nActualBits, UInt32 ui64SrcWidth, UInt32 ui64SrcHeight,IntPtr pFFCCoefficients, ref int pnFFCCoefficientsSize);
    }
}
