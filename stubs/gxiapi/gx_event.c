/*
 * Stand-in for the camera driver: camera events, and the offline, disconnect and reconnect
 * callbacks.
 *
 * Event queue: a camera queues one event for each frame it sends (gx_stream.c). The queue holds
 * at most 64 events; further ones are dropped until it is flushed. GXGetEventNumInQueue counts
 * the events, GXFlushEvent empties the queue. The queue empties when the camera's last open
 * closes.
 *
 * Callbacks belong to the camera and are forgotten when its last open closes. Each camera takes
 * up to 4 offline callbacks (GXRegisterDeviceOfflineCallback hands out a handle for each, which
 * GXUnregisterDeviceOfflineCallback takes back), one disconnect and one reconnect callback (a new
 * registration replaces the old one). Unregistering one that is not registered is refused:
 * INVALID_PARAMETER for an unknown offline handle, INVALID_CALL otherwise.
 *
 * GXStandInSetOnline(sn, online), for tests only: online 0 takes the camera offline (calls on its
 * handles are refused with OFFLINE, it sends no frames, enumeration misses it, closing still
 * works) and runs its offline callbacks, in registration order, then its disconnect callback;
 * online 1 brings it back (its opens and grab go on) and runs its reconnect callback. The
 * callbacks run on a stand-in thread, without gx_mutex, and have returned when the call returns.
 * Setting the state the camera already has runs nothing. An unknown SN is NOT_FOUND_DEVICE.
 */
#include <string.h>
#include "gx_stub.h"

#define EVENT_QUEUE_MAX 64
#define OFFLINE_CALLBACKS_MAX 4

typedef void (*notify_fn)(void *param);
typedef struct { notify_fn fn; void *param; } gx_notify;

typedef struct {
    uint32_t queued;
    gx_notify offline[OFFLINE_CALLBACKS_MAX];   /* a handle is the address of its entry */
    gx_notify disconnect, reconnect;
} gx_events;

static gx_events events[GX_DEVICE_COUNT];

void gx_event_frame_sent(gx_device *dev)
{
    gx_events *e = &events[dev->index];
    if (e->queued < EVENT_QUEUE_MAX)
        e->queued++;
}

void gx_event_device_closed(gx_device *dev)
{
    memset(&events[dev->index], 0, sizeof events[0]);
}

void gx_event_library_reset(void)
{
    memset(events, 0, sizeof events);
}

static int events_of(void *handle, gx_device **dev, gx_events **e)
{
    int st = gx_device_of(handle, dev);
    if (st)
        return st;
    *e = &events[(*dev)->index];
    return GX_STATUS_SUCCESS;
}

GX_API int GXGetEventNumInQueue(void *handle, uint32_t *num)
{
    GX_LOCKED();
    gx_device *dev;
    gx_events *e;
    int st = events_of(handle, &dev, &e);
    if (st)
        return st;
    if (!num)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "Event count pointer is NULL");
    *num = e->queued;
    return GX_STATUS_SUCCESS;
}

GX_API int GXFlushEvent(void *handle)
{
    GX_LOCKED();
    gx_device *dev;
    gx_events *e;
    int st = events_of(handle, &dev, &e);
    if (st)
        return st;
    e->queued = 0;
    return GX_STATUS_SUCCESS;
}

GX_API int GXRegisterDeviceOfflineCallback(void *handle, void *param, notify_fn fn, void **callback)
{
    GX_LOCKED();
    gx_device *dev;
    gx_events *e;
    int st = events_of(handle, &dev, &e);
    if (st)
        return st;
    if (!fn || !callback)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "Offline callback or handle pointer is NULL");
    for (int i = 0; i < OFFLINE_CALLBACKS_MAX; i++) {
        if (!e->offline[i].fn) {
            e->offline[i] = (gx_notify){ fn, param };
            *callback = &e->offline[i];
            return GX_STATUS_SUCCESS;
        }
    }
    return gx_fail(GX_STATUS_OUT_OF_RANGE, "Device %s has %d offline callbacks already", dev->sn, OFFLINE_CALLBACKS_MAX);
}

GX_API int GXUnregisterDeviceOfflineCallback(void *handle, void *callback)
{
    GX_LOCKED();
    gx_device *dev;
    gx_events *e;
    int st = events_of(handle, &dev, &e);
    if (st)
        return st;
    for (int i = 0; i < OFFLINE_CALLBACKS_MAX; i++) {
        if (callback == &e->offline[i] && e->offline[i].fn) {
            e->offline[i].fn = NULL;
            return GX_STATUS_SUCCESS;
        }
    }
    return gx_fail(GX_STATUS_INVALID_PARAMETER, "Not an offline callback handle of device %s", dev->sn);
}

enum { DISCONNECT, RECONNECT };

static int set_notify(void *handle, int which, notify_fn fn, void *param, int registering)
{
    GX_LOCKED();
    gx_device *dev;
    gx_events *e;
    int st = events_of(handle, &dev, &e);
    if (st)
        return st;
    gx_notify *n = which == RECONNECT ? &e->reconnect : &e->disconnect;
    if (registering && !fn)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "Callback is NULL");
    if (!registering && !n->fn)
        return gx_fail(GX_STATUS_INVALID_CALL, "No such callback is registered on device %s", dev->sn);
    *n = (gx_notify){ fn, param };
    return GX_STATUS_SUCCESS;
}

GX_API int GXRegisterDeviceDisconnectCallback(void *handle, void *param, notify_fn fn)
{
    return set_notify(handle, DISCONNECT, fn, param, 1);
}

GX_API int GXUnregisterDeviceDisconnectCallback(void *handle)
{
    return set_notify(handle, DISCONNECT, NULL, NULL, 0);
}

GX_API int GXRegisterDeviceReconnectCallback(void *handle, void *param, notify_fn fn)
{
    return set_notify(handle, RECONNECT, fn, param, 1);
}

GX_API int GXUnregisterDeviceReconnectCallback(void *handle)
{
    return set_notify(handle, RECONNECT, NULL, NULL, 0);
}

typedef struct {
    gx_notify calls[OFFLINE_CALLBACKS_MAX + 1];
    int n;
} gx_calls;

static void *run_calls(void *arg)
{
    gx_calls *c = arg;
    for (int i = 0; i < c->n; i++)
        c->calls[i].fn(c->calls[i].param);
    return NULL;
}

GX_API int GXStandInSetOnline(const char *sn, int32_t online)
{
    gx_calls c = { .n = 0 };
    {
        GX_LOCKED();
        GX_CHECK_INIT();
        gx_device *dev = NULL;
        for (int i = 0; i < GX_DEVICE_COUNT && sn && !dev; i++)
            if (strcmp(gx_devices[i].sn, sn) == 0)
                dev = &gx_devices[i];
        if (!dev)
            return gx_fail(GX_STATUS_NOT_FOUND_DEVICE, "No device '%s'", sn ? sn : "(null)");
        if (dev->offline == !online)
            return GX_STATUS_SUCCESS;
        dev->offline = !online;
        gx_events *e = &events[dev->index];
        if (online) {
            c.calls[c.n] = e->reconnect;
            c.n += e->reconnect.fn != NULL;
        } else {
            for (int i = 0; i < OFFLINE_CALLBACKS_MAX; i++)
                if (e->offline[i].fn)
                    c.calls[c.n++] = e->offline[i];
            c.calls[c.n] = e->disconnect;
            c.n += e->disconnect.fn != NULL;
        }
    }
    pthread_t t;
    if (pthread_create(&t, NULL, run_calls, &c) != 0)
        return gx_fail(GX_STATUS_ERROR, "Cannot start the callback thread");
    pthread_join(t, NULL);
    return GX_STATUS_SUCCESS;
}
