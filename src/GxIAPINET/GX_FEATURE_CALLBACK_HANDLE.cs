namespace GxIAPINET
{
    /// <summary>
    /// Returned by RegisterFeatureCallback and passed back to unregister it.
    /// </summary>
    public abstract class GX_FEATURE_CALLBACK_HANDLE
    {
        public GX_FEATURE_CALLBACK_HANDLE()
        {
        }
    }
}
