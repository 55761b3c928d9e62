/*
 * Wraps one native data stream and gives two ways to get frames: pull calls (GetImage, DQBuf/QBuf)
 * and a push callback. The two are exclusive: after RegisterCaptureCallback, the pull calls throw
 * INVALID_CALL, and StartGrab skips filling the pool. When grabbing starts without a callback, a
 * queue is filled with one empty CFrameData per announced buffer. Each DQBuf takes one of these
 * objects and each QBuf puts it back, all under m_queueMutex. Open must come first, because every
 * public call checks that both handles are non-zero. Most driver calls use the device handle,
 * while start, stop and payload size use the stream handle.
 */
namespace GxIAPINET
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    internal class CGXStream : IGXStream
    {
        public CGXStream()
        {
        }

        /// <summary>
        /// The finalizer only clears the handle fields and makes no driver call.
        /// </summary>
        ~CGXStream()
        {
            m_pDeviceHandleDS = IntPtr.Zero;
            m_pDeviceHandleRemote = IntPtr.Zero;

        }

        public override void StartGrab()
        {
            if (m_bIsStartGrab)
            {
                return;
            }

           // This check runs after the started test, so a second StartGrab returns quietly even on
           // a closed stream.
           __CheckInit();
            m_frameData.Destroy();

            ErrorHelper.CheckGxErrorCode(GxIAPI.GXStartGrab(m_pDeviceHandleDS));

            // The flag is set only after GXStartGrab succeeds, because CheckGxErrorCode throws on
            // failure and leaves the flag false.
            m_bIsStartGrab = true;

            __PrepareImgData();
        }

        public override void StopGrab()
        {
           // The init check comes first here, so Close on a stream whose handles are already zero
           // throws INVALID_CALL.
           __CheckInit();

            if (!m_bIsStartGrab)
            {
                return;
            }

            // The stop status is not checked. The pool is emptied and the flag is cleared whatever
            // the driver returns.
            GxIAPI.GXStopGrab(m_pDeviceHandleDS);

            lock (m_queueMutex)
            {
                m_queueImgData.Clear();
            }

            m_bIsStartGrab = false;
        }

        public override void RegisterCaptureCallback(object objUserParam, CaptureDelegate delCaptureFun)
        {
            __CheckInit();

            GCHandle hCapturerHandle = GCHandle.Alloc(this);
            IntPtr pCapturerHandle = GCHandle.ToIntPtr(hCapturerHandle);
            // Keeping the delegate in a field keeps it reachable, so the garbage collector does
            // not collect it while native code still holds the function pointer.
            m_CallBackDelegate = new GXCaptureCallBack(__CaptureCallback);

            int emStatus = GxIAPI.GXRegisterCaptureCallback(m_pDeviceHandleRemote, pCapturerHandle, m_CallBackDelegate);

            hCapturerHandle.Free();
            ErrorHelper.CheckGxErrorCode(emStatus);

            // These fields are set only after registration succeeds.
            m_bIsRegCallback = true;
            m_objUserParam = objUserParam;
            m_CallBackDelegateUser = delCaptureFun;
        }

        public override void UnregisterCaptureCallback()
        {
            __CheckInit();

            ErrorHelper.CheckGxErrorCode(GxIAPI.GXUnregisterCaptureCallback(m_pDeviceHandleRemote));

            m_bIsRegCallback = false;
        }

        public override IImageData GetImage(uint nTimeout)
        {
            __CheckInit();
            if (m_bIsRegCallback)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_CALL, "Can't call GetImage after register capture callback");
            }

            // The buffer is sized to the current payload size. If the driver call fails, the
            // buffer is freed before the error is raised. On success, the buffer passes to the
            // returned CImageData.
            ulong ullPayLoadSize = GetPayloadSize();
            GX_FRAME_DATA stFrameData = new GX_FRAME_DATA();

            stFrameData.pImgBuf = Marshal.AllocHGlobal((int)ullPayLoadSize);
            if (stFrameData.pImgBuf == IntPtr.Zero)
            {
                throw new CGalaxyException(-15, "Failed to allocate memory");
            }

            int emErrorStatus = GxIAPI.GXGetImage(m_pDeviceHandleRemote, ref stFrameData,nTimeout);
            if (emErrorStatus != (int)GX_STATUS_LIST.GX_STATUS_SUCCESS)
            {
                Marshal.FreeHGlobal(stFrameData.pImgBuf);
                stFrameData.pImgBuf = IntPtr.Zero;

                ErrorHelper.CheckGxErrorCode(emErrorStatus);
            }

            return new CImageData(stFrameData);
        }

        /// <summary>
        /// This differs from GetImage only in how a driver failure is handled: it returns null.
        /// Init, callback and allocation errors still throw.
        /// </summary>
        public override IImageData GetImageNoThrow(uint nTimeout)
        {
            __CheckInit();

            if (m_bIsRegCallback)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_CALL, "Can't call GetImage after register capture callback");
            }

            ulong ullPayLoadSize = GetPayloadSize();
            GX_FRAME_DATA stFrameData = new GX_FRAME_DATA();
            stFrameData.pImgBuf = Marshal.AllocHGlobal((int)ullPayLoadSize);

            if (stFrameData.pImgBuf == IntPtr.Zero)
            {
                throw new CGalaxyException(-15, "Failed to allocate memory");
            }

            int emErrorCode = GxIAPI.GXGetImage(m_pDeviceHandleRemote, ref stFrameData, nTimeout);
            if (emErrorCode != (int)GX_STATUS_LIST.GX_STATUS_SUCCESS)
            {
                Marshal.FreeHGlobal(stFrameData.pImgBuf);
                stFrameData.pImgBuf = IntPtr.Zero;
                return null;
            }

            return new CImageData(stFrameData);
        }

        public override IFrameData DQBuf(uint nTimeout)
        {
            __CheckInit();

            if (m_bIsRegCallback)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_CALL, "Can't call DQBuf after register capture callback");
            }

            if (!m_bIsStartGrab)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_CALL, "Can't call DQBuf before start grab");
            }

            return __DQBuf(nTimeout);
        }

        public override void QBuf(IFrameData frameData)
        {
            __CheckInit();

            if (m_bIsRegCallback)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_CALL, "Can't call QBuf after register capture callback");
            }

            if (!m_bIsStartGrab)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_CALL, "Can't call QBuf before start grab");
            }

            // Passing an IFrameData that is not a CFrameData throws InvalidCastException.
            CFrameData pMyFrameData = (CFrameData)frameData;

            IntPtr pBuf = pMyFrameData.GetFrameBuffer();
            if (pBuf == IntPtr.Zero)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_ERROR, "Invalid buffer Id");
            }

            ErrorHelper.CheckGxErrorCode(GxIAPI.GXQBuf(m_pDeviceHandleRemote, pBuf));

            // The buffer is handed back to the driver before the frame object is cleared and
            // returned to the pool. If GXQBuf throws, the object is not returned to the pool.
            pMyFrameData.Destroy();

            lock (m_queueMutex)
            {
                m_queueImgData.Enqueue(pMyFrameData);
            }
        }

        public override IGXFeatureControl GetFeatureControl()
        {
            __CheckInit();

            return m_objFeatureControl;
        }

        public override void FlushQueue()
        {
        __CheckInit();

            ErrorHelper.CheckGxErrorCode(GxIAPI.GXFlushQueue(m_pDeviceHandleRemote));
        }

        /// <summary>
        /// Takes the data-stream handle from the driver. Called again on an open stream, and after
        /// Close, it takes the handles anew and keeps the frame object.
        /// </summary>
        public void Open(IntPtr hDevice, UInt32 nStreamIndex)
        {
            IntPtr hStream = IntPtr.Zero;
            // The caller's index is zero-based, but the driver takes it one-based, so stream 0 is
            // requested as 1.
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetDataStreamHandleFromDev(hDevice, nStreamIndex + 1, ref hStream));
            m_pDeviceHandleRemote = hDevice;
            m_pDeviceHandleDS = hStream;
            // A new feature control is made on every Open, bound to the new stream handle.
            m_objFeatureControl = new CGXFeatureControl(m_pDeviceHandleDS);
            if (m_frameData == null)
            {
                m_frameData = new CFrameData();
            }
        }

        public bool IsClosed()
        {
            // Only the device handle is tested, and Close clears it, so this is true before Open
            // and after Close.
            return (m_pDeviceHandleRemote == IntPtr.Zero);
        }

        public override void Close()
        {
            this.StopGrab();
            m_frameData.Destroy();

            m_pDeviceHandleDS = IntPtr.Zero;
            m_pDeviceHandleRemote = IntPtr.Zero;
        }

        /// <summary>
        /// Zero buffers is rejected, and the count cannot change while grabbing.
        /// </summary>
        public override void SetAcqusitionBufferNumber(ulong nBufferNum)
        {
            __CheckInit();

            if (nBufferNum == 0)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "The parameter Invalid");
            }

            if (m_bIsStartGrab)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_CALL, "Can't set acqusition buffer number when acqusition");
            }

            ErrorHelper.CheckGxErrorCode(GxIAPI.GXSetAcqusitionBufferNumber(m_pDeviceHandleRemote, nBufferNum));
        }

        public override uint GetOptimalPacketSize()
        {
            __CheckInit();

            uint nOptimalSize = 0;
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetOptimalPacketSize(m_pDeviceHandleRemote, ref nOptimalSize));

            return nOptimalSize;
        }

        public override ulong GetPayloadSize()
        {
            __CheckInit();

            uint nPayloadSize = 0;
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetPayLoadSize(m_pDeviceHandleDS, ref nPayloadSize));

            // The 32-bit driver value is widened to ulong.
            return nPayloadSize;
        }

        public override void RegisterBuffer(IntPtr pBuffer, uint pBufferSize, IntPtr pUserParam)
        {
            __CheckInit();

            ErrorHelper.CheckGxErrorCode(GxIAPI.GXRegisterBuffer(m_pDeviceHandleRemote, pBuffer, pBufferSize, pUserParam));
        }

        public override void UnRegisterBuffer(IntPtr pBuffer)
        {
            __CheckInit();

            ErrorHelper.CheckGxErrorCode(GxIAPI.GXUnRegisterBuffer(m_pDeviceHandleRemote, pBuffer));
        }

        private void __CaptureCallback(ref GX_FRAME_CALLBACK_PARAM pFrameData)
        {
            // The same m_frameData object is filled and passed on every callback, so each new
            // frame overwrites what the user received before.
            m_frameData.SetStFrameData(pFrameData);
          
            m_CallBackDelegateUser(m_objUserParam, m_frameData);
        }

        private void __PrepareImgData()
        {
            if (m_bIsRegCallback)
            {
                return;
            }

            CGXFeatureControl objFeatureControl = new CGXFeatureControl(m_pDeviceHandleDS);

            // For example, an announced count of 5 puts 5 empty CFrameData objects in the pool.
            // That caps the frames held between DQBuf and QBuf at 5.
            Int64 nAnnounceBufferCount = objFeatureControl.GetIntFeature("StreamAnnouncedBufferCount").GetValue();

            lock (m_queueMutex)
            {
                for (Int64 nCnt = 0; nCnt < nAnnounceBufferCount; nCnt++)
                {
                    m_queueImgData.Enqueue(new CFrameData());
                }
            }
        }

        private IFrameData __DQBuf(uint nTimeout)
        {
            CFrameData objFrame = null;
            lock (m_queueMutex)
            {
                // When the pool is empty, OUT_OF_RANGE is thrown before the driver is asked for a
                // buffer. With a pool of 3, a fourth DQBuf without a QBuf throws.
                if (m_queueImgData.Count == 0)
                {
                    throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, "ImgData queue length is 0");
                }
            }
            
            IntPtr pBuffer = IntPtr.Zero;
            ErrorHelper.CheckGxErrorCode(GxIAPI.GXDQBuf(m_pDeviceHandleRemote, ref pBuffer, nTimeout));

            lock (m_queueMutex)
            {
                
                objFrame = m_queueImgData.Dequeue();
            }

            GX_FRAME_BUFFER stFrameBuffer = new GX_FRAME_BUFFER();
            // The buffer address returned by the driver is read as a GX_FRAME_BUFFER header, and
            // the raw address is kept so that QBuf can return it.
            stFrameBuffer = (GX_FRAME_BUFFER)Marshal.PtrToStructure(pBuffer, typeof(GX_FRAME_BUFFER));
            objFrame.SetDQBufFrameData(pBuffer, stFrameBuffer);

            return objFrame;
        }

        private void __CheckInit()
        {
            // This checks that the library is initialised before checking the handles, so either
            // check can throw.
            ErrorHelper.CheckInit();
            if (m_pDeviceHandleDS == IntPtr.Zero || m_pDeviceHandleRemote == IntPtr.Zero)
            {
                throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_CALL, "NULL pointer dereferenced");
            }
        }

        const string CMD_START_CAPTURE = "AcquisitionStart";
        const string CMD_STOP_CAPTURE = "AcquisitionStop";

        private object m_objUserParam;
        private CaptureDelegate m_CallBackDelegateUser;          
        private GXCaptureCallBack m_CallBackDelegate;        
        private bool m_bIsRegCallback = false;
        private bool m_bIsStartGrab = false;
        private bool m_bIsRegisterImageGrabEvent = false;
        /// <summary>
        /// Shared by the capture callback and cleared by StartGrab and Close. Open creates it only
        /// once.
        /// </summary>
        private CFrameData m_frameData;
        private IntPtr m_pDeviceHandleRemote = IntPtr.Zero; 
        private IntPtr m_pDeviceHandleDS = IntPtr.Zero; 
        private CGXFeatureControl m_objFeatureControl;
        /// <summary>
        /// The pool of frame objects for DQBuf/QBuf, always accessed under m_queueMutex.
        /// </summary>
        private Queue<CFrameData> m_queueImgData = new Queue<CFrameData>();
        private Object m_queueMutex = new Object();
    }
}
