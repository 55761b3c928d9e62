/*
 * Public delegate and status enums shared by auto-connect callbacks.
 */
namespace GxIAPINET
{

    /// <summary>
    /// Receives the user parameter given to the handle and the converted status.
    /// </summary>
    public delegate void DeviceAutoConnectDelegate(object objUserParam, GX_AUTO_CONNECTION_STATUS_ENTRY emAutoConnectStatus);

    public enum GX_AUTO_CONNECTION_STATUS_ENTRY
    {
        GX_AUTO_CONNECTION_STATUS_ON = 1,
        GX_AUTO_CONNECTION_STATUS_OFF = 0
    }

    public enum GX_DEVICE_CONNECTION_STATUS_ENTRY
    {
        /// <summary>
        /// The device status adds CONNECT (2) to the same on/off values.
        /// </summary>
        GX_DEVICE_CONNECTION_STATUS_CONNECT = 2,
        GX_DEVICE_CONNECTION_STATUS_ON = 1,
        GX_DEVICE_CONNECTION_STATUS_OFF = 0
    }
}
