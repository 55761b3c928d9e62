namespace GxIAPINET
{
    /// <summary>
    /// 委托定义，设备掉线回调函数
    /// </summary>
    /// <param name="objUserParam">用户自定义参数</param>
    public delegate void DeviceDisconnectDelegate(object objUserParam);

    /// <summary>
    /// 委托定义，设备重连回调函数
    /// </summary>
    /// <param name="objUserParam">用户自定义参数</param>
    public delegate void DeviceReconnectDelegate(object objUserParam);
}
