namespace GxIAPINET
{
    /// <summary>
    /// A frame from DQBuf or a capture callback. Its buffer belongs to the stream and goes back
    /// with QBuf, or when the callback returns.
    /// </summary>
    public abstract class IFrameData : IBaseData
    {
        public IFrameData()
        {
        }
    }
}
