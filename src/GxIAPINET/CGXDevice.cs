using System.Runtime.InteropServices;
using System;

namespace GxIAPINET
{
	/// <summary>
	/// Device class
	/// </summary>
	internal class CGXDevice : IGXDevice
	{
		private const long COLOR_CORRECTION_PARAM = 0;
		private bool m_bIsOpen;
		private IGXDeviceInfo m_deviceInfo;
		private IGXInterface m_objInterface;
		private object m_objUserParam;
        private object m_reconnectParam;
		private object m_disconnectParam;
		private DeviceOfflineDelegate m_offlineDelegate;
		private GXDeviceOfflineCallBack m_deviceOfflinecb;
        private GXDeviceReconnectCallBack m_deviceReconnectcb;
        private GXDeviceDisconnectCallBack m_deviceDisconnectcb;
        private DeviceReconnectDelegate m_reconnectDelegate;
        private DeviceDisconnectDelegate m_disconnectDelegate;
		private GX_DEVICE_OFFLINE_CALLBACK_HANDLE m_deviceOfflineCallbackHandle;
		private IntPtr m_pDeviceHandleRemote = System.IntPtr.Zero;
		private IntPtr m_pDeviceHandleLocal = System.IntPtr.Zero;
		private CGXStream[] m_streamVec;
		private CGXFeatureControl m_localFeatureControl;
		private CGXFeatureControl m_remoteFeatureControl;
		/// <summary>
		/// Constructor of device class
		/// </summary>
		/// <param name="pDeviceHandle">Device handle</param>
		/// <param name="objInterface">Device corresponding to interface objects</param>
		/// <param name="info">Device information object</param>
		public CGXDevice(IntPtr pDeviceHandle, IGXInterface objInterface, IGXDeviceInfo info)
		{
			// The remote handle is the one passed in; the local handle is derived from it here, so
			// the native open must already have succeeded.
			m_pDeviceHandleRemote =pDeviceHandle;
			m_objInterface = objInterface;
			m_deviceInfo = info;
			ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetLocalDeviceHandleFromDev(m_pDeviceHandleRemote, ref m_pDeviceHandleLocal));
			m_localFeatureControl = new CGXFeatureControl(m_pDeviceHandleLocal);
			m_remoteFeatureControl = new CGXFeatureControl(m_pDeviceHandleRemote);
			// This must be set before GetStreamCount, because GetStreamCount calls __CheckIsOpened
			// and would throw -7 while the flag is still false.
			m_bIsOpen = true;
			UInt32 streamCount = GetStreamCount();
			// If the driver reports zero streams, the array is empty and OpenStream rejects every
			// stream ID.
			m_streamVec = new CGXStream[streamCount]; 
			for (int index = 0; index < m_streamVec.Length; index++)
			{
				// Every stream is created and opened up front with its own index, so the array is
				// fully populated when construction ends.
				m_streamVec[index] = new CGXStream();
				m_streamVec[index].Open(m_pDeviceHandleRemote, (UInt32)index);
			}
		}

		~CGXDevice()
		{
		}

		/// <summary>
		/// Obtain the device information of the open device
		/// </summary>
		/// <returns>Device information object</returns>
		public override IGXDeviceInfo GetDeviceInfo()
		{
			ErrorHelper.CheckInit();
			__CheckIsOpened();
			// The user ID is re-read from the remote device on every call, so a name changed on
			// the camera shows up here. If the feature is missing or unreadable, the cached value
			// is returned instead.
			if (m_remoteFeatureControl.IsImplemented("DeviceUserID") && m_remoteFeatureControl.IsReadable("DeviceUserID"))
			{
				// The cast assumes the info object given to the constructor is a CGXDeviceInfo.
				string userId = m_remoteFeatureControl.GetStringFeature("DeviceUserID").GetValue();
				((CGXDeviceInfo)m_deviceInfo).SetUserID(userId);
			}
			return m_deviceInfo;
		}

		/// <summary>
		/// Obtain the number of data stream of current device
		/// </summary>
		/// <returns>Number of data stream</returns>
		public override UInt32 GetStreamCount()
		{
			ErrorHelper.CheckInit();
			__CheckIsOpened();
			UInt32 streamNum = 0;
			ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetDataStreamNumFromDev(m_pDeviceHandleRemote, ref streamNum));
			return streamNum;
		}

		/// <summary>
		/// Open data stream (Open the corresponding data stream based on the data stream number)
		/// <para>Exception:Calling the APIs which are not supported by Runtime edition will throw exceptions</para>
		/// </summary>
		/// <param name="nStreamID">Data stream number</param>
		/// <returns>Data stream object</returns>
		public override IGXStream OpenStream(UInt32 nStreamID)
		{
			ErrorHelper.CheckInit();
			__CheckIsOpened();
			// Valid IDs run from 0 to Length-1. For example, with 2 streams, IDs 0 and 1 are
			// accepted and ID 2 throws -11.
			if (nStreamID >= m_streamVec.Length)
			{
				throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_OUT_OF_RANGE, "nStreamID exceeds maximum limit");
			}
			
			// This always returns the cached object for that index, so repeated calls for the same
			// ID return the same stream instance.
			m_streamVec[nStreamID].Open(m_pDeviceHandleRemote, nStreamID);
			return m_streamVec[nStreamID];
		}

		/// <summary>
		/// Obtain the Feature operation object which refers to the local device Feature object that communicates with the acquisition card
		/// </summary>
		/// <returns>Feature operation object</returns>
		public override IGXFeatureControl GetFeatureControl()
		{
			ErrorHelper.CheckInit();
			__CheckIsOpened();
			return m_localFeatureControl;
		}

		/// <summary>
		/// Obtain the Feature operation object of remote device, the object can operation the Feature of remote device
		/// </summary>
		/// <returns>Feature operation object</returns>
		public override IGXFeatureControl GetRemoteFeatureControl()
		{
			ErrorHelper.CheckInit();
			__CheckIsOpened();
			return m_remoteFeatureControl;
		}

		/// <summary>
		/// Empty device event queue
		/// </summary>
		public override void FlushEvent()
		{
			ErrorHelper.CheckInit();
			__CheckIsOpened();
			ErrorHelper.CheckGxErrorCode(GxIAPI.GXFlushEvent(m_pDeviceHandleRemote));
		}

		/// <summary>
		/// Get the number of events in the device event queue
		/// </summary>
		/// <returns>Number of events in the queue</returns>
		public override UInt32 GetEventNumInQueue()
		{
			ErrorHelper.CheckInit();
			__CheckIsOpened();
			UInt32 eventNum = 0;
			ErrorHelper.CheckGxErrorCode(GxIAPI.GXGetEventNumInQueue(m_pDeviceHandleRemote, ref eventNum));
			return eventNum;
		}

		/// <summary>
		/// Register offline event callback function, special for GEV devices
		/// <para>Exception:Calling the APIs which are not supported by Runtime edition will throw exceptions</para>
		/// </summary>
		/// <param name="objUserParam">Custom parameter object, restored returned by the callback function, can be Null</param>
		/// <param name="delDeviceNotify">Callback function</param>
		/// <returns>Offline event callback function object handle</returns>
		public override GX_DEVICE_OFFLINE_CALLBACK_HANDLE RegisterDeviceOfflineCallback(object objUserParam, DeviceOfflineDelegate delDeviceNotify)
		{
			ErrorHelper.CheckInit();
			__CheckIsOpened();
			GCHandle ptrHandle = GCHandle.Alloc(this);			
			IntPtr ptr = GCHandle.ToIntPtr(ptrHandle);
			IntPtr pHandle = new IntPtr();
			// The delegate is kept in a field so the garbage collector cannot collect it while
			// native code still holds its function pointer.
			m_deviceOfflinecb = new GXDeviceOfflineCallBack(__OfflineCallback);//Convert the method of this class to a delegate that C can identify
			int emStatus = GxIAPI.GXRegisterDeviceOfflineCallback(m_pDeviceHandleRemote, ptr, m_deviceOfflinecb, ref pHandle);
			ptrHandle.Free();
			ErrorHelper.CheckGxErrorCode(emStatus);
			// The user parameter and delegate are stored only after registration succeeded. A
			// failed registration leaves the previous ones in place.
			m_objUserParam = objUserParam;
			m_offlineDelegate = delDeviceNotify;
			// The handle is kept so that Close can unregister this callback later.
			m_deviceOfflineCallbackHandle = new CGX_DEVICE_OFFLINE_CALLBACK_HANDLE(pHandle);
			return m_deviceOfflineCallbackHandle;
		}

		/// <summary>
		/// Un-register offline event callback function
		/// </summary>
		/// <param name="hCallback">The handle of the callback function object to be unregistered</param>
		public override void UnregisterDeviceOfflineCallback(GX_DEVICE_OFFLINE_CALLBACK_HANDLE hCallback)
		{
			// A null handle is rejected with -5 before the init and open checks run. Close relies
			// on this when no offline callback was ever registered.
			if(hCallback == null)
			{
				throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "");
			}
			ErrorHelper.CheckInit();
			__CheckIsOpened();
			CGX_DEVICE_OFFLINE_CALLBACK_HANDLE handle = (CGX_DEVICE_OFFLINE_CALLBACK_HANDLE)hCallback;
			ErrorHelper.CheckGxErrorCode(GxIAPI.GXUnregisterDeviceOfflineCallback(m_pDeviceHandleRemote, handle.GetHandle()));
		}

        /// <summary>
        /// Register device Reconnection callback function
        /// <para>Exception:Calling the APIs which are not supported by Runtime edition will throw exceptions</para>
        /// </summary>
        /// <param name="objUserParam">Custom parameter object, restored returned by the callback function, can be Null</param>
        /// <param name="delDeviceNotify">Callback function</param>
        public override void RegisterDeviceReconnectCallback(object objUserParam, DeviceReconnectDelegate delDeviceNotify)
        {
            ErrorHelper.CheckInit();
            __CheckIsOpened();
            GCHandle ptrHandle = GCHandle.Alloc(this);
            IntPtr ptr = GCHandle.ToIntPtr(ptrHandle);
            // The delegate is held in a field for the same reason as the offline callback: native
            // code keeps its function pointer.
            m_deviceReconnectcb = new GXDeviceReconnectCallBack(__ReconnectCallback);//Convert the method of this class to a delegate that C can identify
            int emStatus = GxIAPI.GXRegisterDeviceReconnectCallback(m_pDeviceHandleRemote, ptr, m_deviceReconnectcb);
            ptrHandle.Free();
            ErrorHelper.CheckGxErrorCode(emStatus);
            // These values are saved only once the native call has succeeded.
            m_reconnectParam = objUserParam;
            m_reconnectDelegate = delDeviceNotify;
        }

        /// <summary>
        /// Un-register device Reconnectcs callback function
        /// </summary>
        public override void UnregisterDeviceReconnectCallback()
        {
            ErrorHelper.CheckInit();
            __CheckIsOpened();
			ErrorHelper.CheckGxErrorCode(GxIAPI.GXUnregisterDeviceReconnectCallback(m_pDeviceHandleRemote));
        }

        /// <summary>
        /// Register device DisConnections callback function
        /// <para>Exception:Calling the APIs which are not supported by Runtime edition will throw exceptions</para>
        /// </summary>
        /// <param name="objUserParam">Custom parameter object, restored returned by the callback function, can be Null</param>
        /// <param name="delDeviceNotify">Callback function</param>
        public override void RegisterDeviceDisconnectCallback(object objUserParam, DeviceDisconnectDelegate delDeviceNotify)
        {
            ErrorHelper.CheckInit();
            __CheckIsOpened();
            GCHandle ptrHandle = GCHandle.Alloc(this);
            IntPtr ptr = GCHandle.ToIntPtr(ptrHandle);
            // The delegate is held in a field so its function pointer stays valid while native
            // code may call it.
            m_deviceDisconnectcb = new GXDeviceDisconnectCallBack(__DisconnectCallback);//Convert the method of this class to a delegate that C can identify
            int emStatus = GxIAPI.GXRegisterDeviceDisconnectCallback(m_pDeviceHandleRemote, ptr, m_deviceDisconnectcb);
            ptrHandle.Free();
            ErrorHelper.CheckGxErrorCode(emStatus);
            // These values are saved only once the native call has succeeded.
            m_disconnectParam = objUserParam;
            m_disconnectDelegate = delDeviceNotify;
        }

        /// <summary>
        /// Un-register device Disconnect callback function
        /// </summary>
        public override void UnregisterDeviceDisconnectCallback()
        {
            ErrorHelper.CheckInit();
            __CheckIsOpened();
			ErrorHelper.CheckGxErrorCode(GxIAPI.GXUnregisterDeviceDisconnectCallback(m_pDeviceHandleRemote));
        }

		/// <summary>
		/// Export the current devices configuration to the configuration file
		/// <para>Exception:Calling the APIs which are not supported by Runtime edition will throw exceptions</para>
		/// </summary>
		/// <param name="strFilePath">The file path, must be the full path of the configuration file</param>
		public override void ExportConfigFile(string strFilePath)
		{
			ErrorHelper.CheckInit();
			__CheckIsOpened();
			ErrorHelper.CheckGxErrorCode(GxIAPI.GXExportConfigFile(m_pDeviceHandleRemote, strFilePath));
		}

		/// <summary>
		/// Configure current devices from the configuration file
		/// <para>Exception:Calling the APIs which are not supported by Runtime edition will throw exceptions</para>
		/// </summary>
		/// <param name="strFilePath">The file path, must be the full path of the configuration file</param>
		public override void ImportConfigFile(string strFilePath)
		{
			ErrorHelper.CheckInit();
			__CheckIsOpened();
			ErrorHelper.CheckGxErrorCode(GxIAPI.GXImportConfigFile(m_pDeviceHandleRemote, strFilePath, false));
		}

		/// <summary>
		/// Close Device
		/// </summary>
		public override void Close()
		{
			ErrorHelper.CheckInit();
			// The device is removed from the factory on every call, even when it is already
			// closed. The m_bIsOpen guard below makes repeated Close calls otherwise do nothing.
			CGXFactory.GetInstance().RemoveDevice(this);
			if (m_bIsOpen)
			{
				try
				{
					// Failures are swallowed so that closing continues. If no offline callback was
					// registered, the handle is null, the call throws -5, and that exception is
					// ignored.
					UnregisterDeviceOfflineCallback(m_deviceOfflineCallbackHandle);
				}
				catch (System.Exception)
				{
				}
				// Grabbing is stopped on every open stream before the device handle is closed.
				foreach(CGXStream dataStream in m_streamVec)
				{
					if (dataStream != null && !dataStream.IsClosed())
					{
						dataStream.StopGrab();
					}
				}
				GxIAPI.GXCloseDevice(m_pDeviceHandleRemote);
				// Streams are closed after the device. Each failure is swallowed so the remaining
				// streams are still closed.
				foreach (CGXStream dataStream in m_streamVec)
				{
					if (dataStream != null && !dataStream.IsClosed())
					{
						try
						{
							dataStream.Close();
						}
						catch (System.Exception)
						{
						}
					}
				}
				// Once the handles are zeroed and the flag is cleared, every guarded method throws
				// -7.
				m_pDeviceHandleRemote = System.IntPtr.Zero;
				m_pDeviceHandleLocal = System.IntPtr.Zero;
				m_bIsOpen = false;
				m_deviceInfo = null;
			}
		}

		/// <summary>
		/// Create image processing configuration object
		/// <para>Exception:Calling the APIs which are not supported by Runtime edition will throw exceptions</para>
		/// </summary>
		/// <returns>Image processing configuration object</returns>
		public override IImageProcessConfig CreateImageProcessConfig()
		{
			ErrorHelper.CheckInit();
			__CheckIsOpened();
			// If the camera lacks ColorCorrectionParam, the default of 0 is used. If the feature
			// exists but cannot be read, the method throws -1 rather than falling back to the
			// default.
			long colorCorrectionParam = COLOR_CORRECTION_PARAM;
			IGXFeatureControl featureControl = GetRemoteFeatureControl();
			if (featureControl.IsImplemented("ColorCorrectionParam"))
			{
				if (featureControl.IsReadable("ColorCorrectionParam"))
				{
					colorCorrectionParam = featureControl.GetIntFeature("ColorCorrectionParam").GetValue();
				}
				else
				{
					throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_ERROR, "ColorCorrectionParam does not support read.");
				}
			}
			else
			{
				colorCorrectionParam = COLOR_CORRECTION_PARAM;
			}
			return new CImageProcessConfig(colorCorrectionParam);
		}

		/// <summary>
		/// Exports the current parameters of the device to the configuration file. The configuration file records all the parameters.
		/// <para>Exception:Calling the APIs which are not supported by Runtime edition will throw exceptions</para>
		/// </summary>
		/// <param name="strFilePath">Path of the configuration file, which must be complete, including the full name of the file.</param>
		public override void ExportConfigFileW(string strFilePath)
		{
			ErrorHelper.CheckInit();
			__CheckIsOpened();
			ErrorHelper.CheckGxErrorCode(GxIAPI.GXExportConfigFileW(m_pDeviceHandleRemote, strFilePath));
		}

		/// <summary>
		/// Imports a specified configuration file, in which all parameters are recorded, to the device.
		/// <para>Exception:Calling the APIs which are not supported by Runtime edition will throw exceptions</para>
		/// </summary>
		/// <param name="strFilePath">Path of the configuration file, which must be complete, including the full name of the file.</param>
		public override void ImportConfigFileW(string strFilePath)
		{
			ErrorHelper.CheckInit();
			__CheckIsOpened();
			ErrorHelper.CheckGxErrorCode(GxIAPI.GXImportConfigFileW(m_pDeviceHandleRemote, strFilePath, false));
		}

		/// <summary>
		/// Get the parent interface object of device
		/// </summary>
		/// <returns>The interface object of the device</returns>
		public override IGXInterface GetParentInterface()
		{
			ErrorHelper.CheckInit();
			__CheckIsOpened();
			return m_objInterface;
		}

		/// <summary>
        /// Offline event callback processing function
		/// </summary>
        /// <param name="pUserParam">User custom parameters registered with the device Callback</param>
        private void __OfflineCallback(IntPtr pUserParam)
		{
            // Determine whether the registered callback function is empty
			if(m_offlineDelegate != null)
			{
                // Call the callback function
				m_offlineDelegate.Invoke(m_objUserParam);
			}
		}

        /// <summary>
        /// Device disconnection callback processing function
        /// </summary>
        /// <param name="pUserParam">User custom parameters registered with the device Callback</param>
        private void __DisconnectCallback(IntPtr pUserParam)
        {
            // Determine whether the registered callback function is empty
			if(m_disconnectDelegate != null)
			{
                // Call the callback function
                m_disconnectDelegate.Invoke(m_disconnectParam);
			}
        }

        /// <summary>
        /// Device reconnection callback processing function
        /// </summary>
        /// <param name="pUserParam">User custom parameters registered with the device Callback</param>
        private void __ReconnectCallback(IntPtr pUserParam)
        {
            // Determine whether the registered callback function is empty
			if(m_reconnectDelegate != null)
			{
                // Call the callback function
                m_reconnectDelegate.Invoke(m_reconnectParam);
			}
        }

		/// <summary>
		/// Determine whether the device has been opened
		/// </summary>
		private void __CheckIsOpened()
		{
            // Exceptions that are thrown if the device has been closed
			if (m_bIsOpen == false)
			{
				// Every public method except Close and the null-handle check runs this guard after
				// ErrorHelper.CheckInit.
				throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_CALL, "It is forbidden to call the interface after turning off the device");
			}
		}
	}
}
