namespace GxIAPINET
{
    /// <summary>
    /// Returned by RegisterDeviceOfflineCallback and passed back to unregister it.
    /// </summary>
    public abstract class GX_DEVICE_OFFLINE_CALLBACK_HANDLE
    {
        public GX_DEVICE_OFFLINE_CALLBACK_HANDLE()
        {
        }
    }
}
