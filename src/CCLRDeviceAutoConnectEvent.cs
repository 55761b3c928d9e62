/*
 * Runs device auto-connect events on a dedicated managed thread and tracks that thread, a pointer
 * to a native event object and a callback handle guarded by a lock. Start launches the thread on
 * __Run only once. Stop clears the started flag, passes the native pointer to Module1.pij, then
 * joins the thread before forgetting it. Dispose(true) disposes the callback handle under the lock
 * and then always disposes the lock itself.
 */
using msclr;
using System;
using System.Threading;
using Microsoft.VisualC;

internal partial class CCLRDeviceAutoConnectEvent : IDisposable
{
    private Thread m_objDeviceAutoConnectEventThread = null;
    /// <summary>
    /// Set by Start and cleared by Stop, so a second Start is ignored and a Stop without a running
    /// thread does nothing.
    /// </summary>
    private bool m_bDeviceAutoConnectThreadStarted = false;
    private unsafe CNativeDeviceAutoConnectEvent* m_pobjCNativeDeviceAutoConnectEvent = null;
    private object m_objCallbackLock = null;
    private readonly @lock m_objCallbackLockPointer;
    private GxIAPINET.GX_DEVICE_AUTOCONNECT_CALLBACK_HANDLE m_objDeviceAutoConnectHandle = null;
    private unsafe void* m_hDevice = null;
    private bool m_bDeviceOffline = false;

    private void __dtor()
    {
        try
        {
            CCLRDeviceAutoConnectHandle handle = null;
            this.m_objCallbackLockPointer.acquire();
            handle = this.m_objDeviceAutoConnectHandle as CCLRDeviceAutoConnectHandle;
            handle.Dispose();
            this.m_objCallbackLockPointer.release();
        }
        finally
        {
            // The finally block disposes the lock even if disposing the handle throws.
            this.m_objCallbackLockPointer.Dispose();
        }
    }

    private void __finalize()
    {
        GC.Collect();
    }

    public void Start()
    {
        if (!this.m_bDeviceAutoConnectThreadStarted)
        {
            this.m_bDeviceAutoConnectThreadStarted = true;
            // The thread runs __Run on this instance.
            this.m_objDeviceAutoConnectEventThread = new Thread(new ThreadStart(this.__Run));
            this.m_objDeviceAutoConnectEventThread.Start();
        }
    }

    public unsafe bool Stop()
    {
        bool flag2;
        // Stop returns true on both paths.
        bool flag = true;
        if (!this.m_bDeviceAutoConnectThreadStarted)
        {
            flag2 = flag;
        }
        else
        {
            this.m_bDeviceAutoConnectThreadStarted = false;
            Module1.pij(this.m_pobjCNativeDeviceAutoConnectEvent);
            // Join blocks until __Run returns, so the thread field is cleared only after the
            // thread has finished.
            this.m_objDeviceAutoConnectEventThread.Join();
            this.m_objDeviceAutoConnectEventThread = null;
            flag2 = flag;
        }
        return flag2;
    }

    public int GetDeviceAutoConnectThreadID()
    {
        // Returns -1 when no thread exists, such as before Start or after Stop.
        int num = -1;
        if (null != this.m_objDeviceAutoConnectEventThread)
        {
            num = this.m_objDeviceAutoConnectEventThread.ManagedThreadId;
        }
        int num2 = num;
        return num2;
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.__dtor();
        }
        else
        {
            // The finalizer path only requests a garbage collection.
            this.__finalize();
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
}
