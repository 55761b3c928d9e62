using System;

namespace GxIAPINET
{
    /// <summary>
    /// A frame from GetImage. It owns its image buffer until Destroy, or until it is collected.
    /// </summary>
    public abstract class IImageData : IBaseData
    {
        public IImageData()
        {
        }

        /// <summary>
        /// Frees the image buffer and the work buffers; the frame is unusable afterwards.
        /// </summary>
        public abstract void Destroy();
    }
}
