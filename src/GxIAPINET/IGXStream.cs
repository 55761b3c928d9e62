/*
 * Abstract contract for one camera data stream: starting and stopping acquisition, taking frames
 * by GetImage, by the DQBuf/QBuf pair or by a registered callback, and sizing or registering
 * buffers. No bodies or shared state appear here, so the required order of calls and the behaviour
 * on failure belong to each derived class.
 */
using System;

namespace GxIAPINET
{
    /// <summary>
    /// A camera's data stream: frames by polling, by buffer queue or by callback.
    /// </summary>
    public abstract class IGXStream
    {
        public IGXStream()
        {
        }

        public abstract void StartGrab();

        public abstract void StopGrab();

        public abstract void RegisterCaptureCallback(object objUserParam, CaptureDelegate delCaptureFun);

        public abstract void UnregisterCaptureCallback();

        public abstract IImageData GetImage(uint nTimeout);

        public abstract IImageData GetImageNoThrow(uint nTimeout);

        public abstract IFrameData DQBuf(uint nTimeout);

        public abstract void QBuf(IFrameData frameData);

        public abstract IGXFeatureControl GetFeatureControl();

        public abstract void FlushQueue();

        public abstract void Close();

        public abstract void SetAcqusitionBufferNumber(ulong nBufferNum);

        public abstract uint GetOptimalPacketSize();

        public abstract ulong GetPayloadSize();

        public abstract void RegisterBuffer(IntPtr pBuffer, uint pBufferSize, IntPtr pUserParam);

        public abstract void UnRegisterBuffer(IntPtr pBuffer);
    }
}
