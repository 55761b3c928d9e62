/*
 * An open camera as returned by the factory's Open calls. Streams come from OpenStream by index
 * and features from two separate feature controls. Callbacks report offline, disconnect and
 * reconnect events, and Close ends the session.
 */
using System;

namespace GxIAPINET
{
    /// <summary>
    /// An opened camera: its features, data streams, events and configuration files.
    /// </summary>
    public abstract class IGXDevice
    {
        public IGXDevice()
        {
        }

        public abstract IGXDeviceInfo GetDeviceInfo();

        public abstract UInt32 GetStreamCount();

        /// <summary>
        /// Program passes 0 here for the first stream, while the native nDSIndex counts from 1.
        /// </summary>
        public abstract IGXStream OpenStream(UInt32 nStreamID);

        public abstract IGXFeatureControl GetFeatureControl();

        public abstract IGXFeatureControl GetRemoteFeatureControl();

        public abstract void FlushEvent();

        public abstract UInt32 GetEventNumInQueue();

        /// <summary>
        /// The returned handle is the argument UnregisterDeviceOfflineCallback takes; the reconnect
        /// and disconnect pairs need none.
        /// </summary>
        public abstract GX_DEVICE_OFFLINE_CALLBACK_HANDLE RegisterDeviceOfflineCallback(object objUserParam, DeviceOfflineDelegate delDeviceNotify);

        public abstract void UnregisterDeviceOfflineCallback(GX_DEVICE_OFFLINE_CALLBACK_HANDLE hCallback);

        public abstract void RegisterDeviceReconnectCallback(object objUserParam, DeviceReconnectDelegate delDeviceNotify);

        public abstract void UnregisterDeviceReconnectCallback();

        public abstract void RegisterDeviceDisconnectCallback(object objUserParam, DeviceDisconnectDelegate delDeviceNotify);

        public abstract void UnregisterDeviceDisconnectCallback();

        public abstract void ExportConfigFile(string strFilePath);

        public abstract void ImportConfigFile(string strFilePath);

        /// <summary>
        /// Program stops the grab and closes its stream before calling this.
        /// </summary>
        public abstract void Close();

        public abstract IImageProcessConfig CreateImageProcessConfig();

        public abstract void ExportConfigFileW(string strFilePath);

        public abstract void ImportConfigFileW(string strFilePath);

        public abstract IGXInterface GetParentInterface();
    }
}
