/*
 * Holds a user parameter and a DeviceAutoConnectDelegate under the shared callback-handle base
 * type. OnDeviceAutoConnectCallback turns a raw status number into GX_AUTO_CONNECTION_STATUS_ENTRY
 * and passes it to the delegate together with the stored parameter. Disposal does no work, because
 * __finalize is empty.
 */
using System;
using GxIAPINET;

internal class CCLRDeviceAutoConnectHandle : GX_DEVICE_AUTOCONNECT_CALLBACK_HANDLE, IDisposable
{
    private object m_objUserParam = null;
    private DeviceAutoConnectDelegate m_delDeviceNotify = null;

    public CCLRDeviceAutoConnectHandle(object objUserParam, DeviceAutoConnectDelegate delDeviceNotify)
    {
        this.m_objUserParam = objUserParam;
        this.m_delDeviceNotify = delDeviceNotify;
    }

    private void __dtor()
    {
        this.__finalize();
    }

    private void __finalize()
    {
    }

    public object GetObject()
    {
        return this.m_objUserParam;
    }

    public void OnDeviceAutoConnectCallback(uint nAutoConnectStatus)
    {
        // The cast does not check the value: 1 becomes ON and 0 becomes OFF, and any other number
        // passes through as an unnamed enum value.
        GX_AUTO_CONNECTION_STATUS_ENTRY emAutoConnectStatus = (GX_AUTO_CONNECTION_STATUS_ENTRY)nAutoConnectStatus;
        this.m_delDeviceNotify(this.m_objUserParam, emAutoConnectStatus);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.__dtor();
        }
        else
        {
            this.__finalize();
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
}
