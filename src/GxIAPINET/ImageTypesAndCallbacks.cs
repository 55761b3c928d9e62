 namespace GxIAPINET{
    using System;
    using System.Drawing;

    /// <summary>Actual Bits</summary>
    public enum GX_ACTUAL_BITS
    {
        /// <summary>Actual Bits 16</summary>
        GX_ACTUAL_BITS_16   = 16,
        /// <summary>Actual Bits 14</summary>
        GX_ACTUAL_BITS_14   = 14,
        /// <summary>Actual Bits 12</summary>
        GX_ACTUAL_BITS_12   = 12,
        /// <summary>Actual Bits 10</summary>
        GX_ACTUAL_BITS_10   = 10,
        /// <summary>Actual Bits 8</summary>
        GX_ACTUAL_BITS_8    = 8,
    };

    /// <summary>Color Filter Alignment Mode</summary>
    public enum GX_PIXEL_COLOR_FILTER
    {
        /// <summary>無濾鏡 Mono Camera</summary>
        NONE    = 0,
        /// <summary>RGGB Format</summary>
        BAYERRG = 1,
        /// <summary>GBRG Format</summary>
        BAYERGB = 2,
        /// <summary>GRBG Format</summary>
        BAYERGR = 3,
        /// <summary>BGGR Format</summary>
        BAYERBG = 4
    };

    /// <summary>
    /// 色彩校正矩陣
    /// </summary>
    public  struct COLOR_TRANSFORM_FACTOR
    {
        /// <summary>增益[00]</summary>
        public float fGain00;
        /// <summary>增益[01]</summary>
        public float fGain01;
        /// <summary>增益[02]</summary>
        public float fGain02;
        /// <summary>增益[10]</summary>
        public float fGain10;
        /// <summary>增益[11]</summary>
        public float fGain11;
        /// <summary>增益[12]</summary>
        public float fGain12;
        /// <summary>增益[20]</summary>
        public float fGain20;
        /// <summary>增益[21]</summary>
        public float fGain21;
        /// <summary>增益[22]</summary>
        public float fGain22;
    };

    /// <summary>
    /// 图像数据结构体
    /// </summary>
    public struct GX_IMAGE_INFO
    {
        /// <summary>用于保存图像的原始图像buffer地址</summary>
        public IntPtr pInputBuffer;
        /// <summary>用于保存图像的原始图像的宽</summary>
        public uint nWidth;
        /// <summary>用于保存图像的原始图像的高</summary>
        public uint nHeight;
        /// <summary>用于保存图像的原始图像格式</summary>
        public GX_PIXEL_FORMAT_ENTRY emSrcFormat;
    };


    #region Callback delegates

    /// <summary>Callback func(设备掉线)</summary>
    public delegate void DeviceOfflineDelegate(object objUserParam);
    /// <summary>Callback func(图像数据处理)</summary>
    /// <remarks>
    /// <para>设计注记: </para>
    ///	<list type="bullet">
    ///		<item>
    ///			（1）显示主线程为UI线程，回调线程为数据接收线程，请勿在回调函数里进行耗时处理，请保证回调线程尽快完成回调，以免耽误下一帧数据获取。
    ///		</item>
    ///		<item>
    ///			（2）回调线程可以获取并调用图像数据内容，但是禁止对显示对象（窗体等）进行控制（如相机切换，相机及设备一些主动发送命令等）
    ///		</item>				
    ///	</list>	
    ///	
    /// <para>参数: </para>
    ///	<list type="bullet">
    ///		<item>
    ///			objUserParam（输入参数）自定义用户参数，注册回调函数时自定义的用户参数。
    ///		</item>
    ///		<item>
    ///			objIFrameData（输入参数输出参数）帧数据，不可以在回调函数内Release IFrameData，采集回调函数完成后由API内部调用释放该对象。
    ///		</item>				
    ///	</list>	
    /// </remarks>
    public delegate void CaptureDelegate(object objUserParam, IFrameData objIFrameData);
    /// <summary>Callback func(feature更新)</summary>
    public delegate void FeatureDelegate(object objUserParam, string strFeatureName);

    #endregion
}
