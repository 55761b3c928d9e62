namespace GxIAPINET
{
    /// <summary>
    /// Empty base type that lets callback handles be stored under one public type.
    /// </summary>
    public abstract class GX_DEVICE_AUTOCONNECT_CALLBACK_HANDLE
    {
        public GX_DEVICE_AUTOCONNECT_CALLBACK_HANDLE()
        {
        }
    }
}
