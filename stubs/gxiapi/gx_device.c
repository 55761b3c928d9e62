/*
 * Stand-in for the camera driver: enumeration, interfaces, opening and closing cameras.
 *
 * An enumeration lists the interfaces of the transport types asked for (all of them, or the mask
 * of GXUpdateAllDeviceListEx) and the online cameras on them; GXUpdateDeviceList lists a GigE
 * camera only while its address lies in its interface's subnet, GXUpdateAllDeviceList lists it
 * wherever it is. Interfaces are numbered from 1 in the order of gx_world.c.
 *
 * GXOpenDevice finds an online camera by SN, IP, MAC (AA-BB-CC-DD-EE-FF, any case) or user ID.
 * A camera open with exclusive access admits no other open; one open with control access admits
 * read-only opens only; read-only opens admit anything but exclusive access. Each open gets its
 * own handle; when the last one closes, the camera stops grabbing (gx_hook_device_closed).
 * Each camera has one data stream, numbered 1.
 */
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include "gx_stub.h"

typedef struct {
    uint32_t ip, mask, gateway, net_export;
    uint64_t mac;
    char vendor[64], model[64], sn[64], display[128], device_id[64], manufacturer[64], version[64], user[64];
    uint32_t reserved[64];
} FULL_GEV_DEVICE_INFO;

typedef struct {
    char vendor[64], model[64], sn[64], display[128], device_id[64], manufacturer[64], version[64], user[64];
    uint32_t reserved[64];
} FULL_U3V_DEVICE_INFO;

typedef struct {
    int32_t dev_class;
    int32_t access_status;
    uint32_t reserved[4];
    union { FULL_GEV_DEVICE_INFO gev; FULL_U3V_DEVICE_INFO u3v; uint8_t reserved[1024]; } info;
} GX_FULL_DEVICE_INFO;

typedef struct {
    char model[64], id[64], display[64], sn[64], description[256];
    uint32_t ip, mask, gateway, nop;
    uint64_t mac;
    uint32_t reserved[64];
} GEV_SPECIAL_INTERFACE_INFO;

typedef struct {
    char model[64], id[64], display[64], sn[64], description[256];
    uint32_t reserved[64];
} U3V_SPECIAL_INTERFACE_INFO;

typedef struct {
    int32_t tl_type;
    uint32_t reserved[5];
    union { GEV_SPECIAL_INTERFACE_INFO gev; U3V_SPECIAL_INTERFACE_INFO u3v; uint32_t reserved[256]; } info;
} GX_INTERFACE_SPECIAL_INFO;

typedef struct {
    const char *content;
    int32_t open_mode;
    int32_t access_mode;
} GX_OPEN_PARAM;

#define COPY(dst, src) snprintf(dst, sizeof dst, "%s", src)

static int in_subnet(gx_device *dev)
{
    uint32_t ip = (uint32_t)gx_int(&dev->local, "GevDeviceIPAddress");
    return (ip & dev->iface->mask) == (dev->iface->ip & dev->iface->mask);
}

static int enumerate(uint32_t *num, int tl_mask, int subnet_only)
{
    GX_LOCKED();
    GX_CHECK_INIT();
    if (!num)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "Device count pointer is NULL");
    *num = 0;
    for (int i = 0; i < GX_INTERFACE_COUNT; i++)
        gx_interfaces[i].listed = (gx_interfaces[i].tl_type & tl_mask) != 0;
    for (int i = 0; i < GX_DEVICE_COUNT; i++) {
        gx_device *dev = &gx_devices[i];
        dev->listed = dev->iface->listed && !dev->offline
                      && !(subnet_only && dev->dev_class == CLASS_GEV && !in_subnet(dev));
        *num += dev->listed;
    }
    return GX_STATUS_SUCCESS;
}

GX_API int GXUpdateDeviceList(uint32_t *num, uint32_t timeout)
{
    return enumerate(num, TL_GEV | TL_U3V, 1);
}

GX_API int GXUpdateAllDeviceList(uint32_t *num, uint32_t timeout)
{
    return enumerate(num, TL_GEV | TL_U3V, 0);
}

GX_API int GXUpdateAllDeviceListEx(uint64_t tl_mask, uint32_t *num, uint32_t timeout)
{
    return enumerate(num, (int)tl_mask, 0);
}

GX_API int GXGetInterfaceNum(uint32_t *num)
{
    GX_LOCKED();
    GX_CHECK_INIT();
    if (!num)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "Interface count pointer is NULL");
    *num = 0;
    for (int i = 0; i < GX_INTERFACE_COUNT; i++)
        *num += gx_interfaces[i].listed;
    return GX_STATUS_SUCCESS;
}

/* The index-th (from 1) interface of the last enumeration. */
static int interface_at(uint32_t index, gx_interface **iface)
{
    if (!gx_initialized)
        return gx_fail(GX_STATUS_NOT_INIT_API, "The library is not initialized");
    for (int i = 0; i < GX_INTERFACE_COUNT; i++) {
        if (gx_interfaces[i].listed && --index == 0) {
            *iface = &gx_interfaces[i];
            return GX_STATUS_SUCCESS;
        }
    }
    return gx_fail(GX_STATUS_OUT_OF_RANGE, "No interface with that index");
}

static void fill_interface_info(gx_interface *f, GX_INTERFACE_SPECIAL_INFO *info)
{
    memset(info, 0, sizeof *info);
    info->tl_type = f->tl_type;
    U3V_SPECIAL_INTERFACE_INFO *u = &info->info.u3v;   /* the strings lie alike in both */
    COPY(u->model, f->model);
    COPY(u->id, f->id);
    COPY(u->display, f->display_name);
    COPY(u->sn, f->sn);
    COPY(u->description, f->description);
    if (f->tl_type == TL_GEV) {
        info->info.gev.ip = f->ip;
        info->info.gev.mask = f->mask;
        info->info.gev.gateway = f->gateway;
        info->info.gev.mac = f->mac;
    }
}

GX_API int GxGetInterfaceSpecialInfo(uint32_t index, GX_INTERFACE_SPECIAL_INFO *info)
{
    GX_LOCKED();
    gx_interface *f;
    int st = interface_at(index, &f);
    if (st)
        return st;
    if (!info)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "Interface info pointer is NULL");
    fill_interface_info(f, info);
    return GX_STATUS_SUCCESS;
}

GX_API int GXGetInterfaceHandle(uint32_t index, void **handle)
{
    GX_LOCKED();
    gx_interface *f;
    int st = interface_at(index, &f);
    if (st)
        return st;
    if (!handle)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "Interface handle pointer is NULL");
    *handle = &f->map;
    return GX_STATUS_SUCCESS;
}

static int access_status(gx_device *dev)
{
    if (dev->exclusive_open)
        return ACCESS_STATUS_NOACCESS;
    return dev->control_open ? ACCESS_STATUS_READONLY : ACCESS_STATUS_READWRITE;
}

static void fill_device_info(gx_device *dev, GX_FULL_DEVICE_INFO *info)
{
    memset(info, 0, sizeof *info);
    info->dev_class = dev->dev_class;
    info->access_status = access_status(dev);
    const char *user = gx_find(&dev->remote, "DeviceUserID")->s;
    if (dev->dev_class == CLASS_GEV) {
        FULL_GEV_DEVICE_INFO *g = &info->info.gev;
        g->ip = (uint32_t)gx_int(&dev->local, "GevDeviceIPAddress");
        g->mask = (uint32_t)gx_int(&dev->local, "GevDeviceSubnetMask");
        g->gateway = (uint32_t)gx_int(&dev->local, "GevDeviceGateway");
        g->mac = dev->mac;
        COPY(g->vendor, dev->vendor); COPY(g->model, dev->model); COPY(g->sn, dev->sn);
        COPY(g->display, dev->display_name); COPY(g->device_id, dev->device_id);
        COPY(g->manufacturer, dev->manufacturer_info); COPY(g->version, dev->version); COPY(g->user, user);
    } else {
        FULL_U3V_DEVICE_INFO *u = &info->info.u3v;
        COPY(u->vendor, dev->vendor); COPY(u->model, dev->model); COPY(u->sn, dev->sn);
        COPY(u->display, dev->display_name); COPY(u->device_id, dev->device_id);
        COPY(u->manufacturer, dev->manufacturer_info); COPY(u->version, dev->version); COPY(u->user, user);
    }
}

/* The cameras the last enumeration found on that interface; a NULL list only counts them. */
GX_API int GXGetInterfaceDeviceList(void *handle, GX_FULL_DEVICE_INFO *list, uint32_t *num)
{
    GX_LOCKED();
    gx_nodemap *map;
    int st = gx_port_of(handle, &map);
    if (st)
        return st;
    if (map->kind != MAP_INTERFACE)
        return gx_fail(GX_STATUS_INVALID_HANDLE, "Handle is not an interface's");
    if (!num)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "Device count pointer is NULL");
    uint32_t n = 0;
    for (int i = 0; i < GX_DEVICE_COUNT; i++) {
        gx_device *dev = &gx_devices[i];
        if (!dev->listed || &dev->iface->map != map)
            continue;
        if (list && n < *num)
            fill_device_info(dev, &list[n]);
        n++;
    }
    *num = n;
    return GX_STATUS_SUCCESS;
}

static int matches(gx_device *dev, const GX_OPEN_PARAM *p)
{
    char buf[32];
    switch (p->open_mode) {
    case OPEN_SN:
        return strcmp(dev->sn, p->content) == 0;
    case OPEN_USERID:
        return strcmp(gx_find(&dev->remote, "DeviceUserID")->s, p->content) == 0;
    case OPEN_IP:
        if (dev->dev_class != CLASS_GEV)
            return 0;
        gx_ip_string((uint32_t)gx_int(&dev->local, "GevDeviceIPAddress"), buf, sizeof buf);
        return strcmp(buf, p->content) == 0;
    case OPEN_MAC:
        if (dev->dev_class != CLASS_GEV)
            return 0;
        gx_mac_string(dev->mac, buf, sizeof buf);
        return strcasecmp(buf, p->content) == 0;
    }
    return 0;
}

GX_API int GXOpenDevice(const GX_OPEN_PARAM *param, void **handle)
{
    GX_LOCKED();
    GX_CHECK_INIT();
    if (!param || !param->content || !handle)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "Open parameter is NULL");
    if (param->open_mode < OPEN_SN || param->open_mode > OPEN_USERID)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "Unknown open mode %d", param->open_mode);
    gx_device *dev = NULL;
    for (int i = 0; i < GX_DEVICE_COUNT && !dev; i++)
        if (!gx_devices[i].offline && matches(&gx_devices[i], param))
            dev = &gx_devices[i];
    if (!dev)
        return gx_fail(GX_STATUS_NOT_FOUND_DEVICE, "No device found for '%s'", param->content);

    int mode = param->access_mode;
    if (mode != ACCESS_READONLY && mode != ACCESS_CONTROL && mode != ACCESS_EXCLUSIVE)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "Unknown access mode %d", mode);
    if (dev->exclusive_open || (mode == ACCESS_EXCLUSIVE && (dev->control_open || dev->readonly_opens))
        || (mode == ACCESS_CONTROL && dev->control_open))
        return gx_fail(GX_STATUS_INVALID_ACCESS, "Device %s is already open with %s access", dev->sn,
                       dev->exclusive_open ? "exclusive" : dev->control_open ? "control" : "read-only");

    gx_session *s = NULL;
    for (int i = 0; i < GX_SESSION_COUNT && !s; i++)
        if (gx_sessions[i].magic != GX_SESSION_MAGIC)
            s = &gx_sessions[i];
    if (!s)
        return gx_fail(GX_STATUS_ERROR, "Too many open devices");
    s->magic = GX_SESSION_MAGIC;
    s->dev = dev;
    s->access_mode = mode;
    if (mode == ACCESS_EXCLUSIVE)
        dev->exclusive_open = 1;
    else if (mode == ACCESS_CONTROL)
        dev->control_open = 1;
    else
        dev->readonly_opens++;
    *handle = s;
    return GX_STATUS_SUCCESS;
}

/* Closing works on an offline camera too. */
GX_API int GXCloseDevice(void *handle)
{
    GX_LOCKED();
    GX_CHECK_INIT();
    gx_session *s = handle;
    if (s < gx_sessions || s >= gx_sessions + GX_SESSION_COUNT || s->magic != GX_SESSION_MAGIC)
        return gx_fail(GX_STATUS_INVALID_HANDLE, "Invalid device handle");
    gx_device *dev = s->dev;
    if (s->access_mode == ACCESS_EXCLUSIVE)
        dev->exclusive_open = 0;
    else if (s->access_mode == ACCESS_CONTROL)
        dev->control_open = 0;
    else
        dev->readonly_opens--;
    s->magic = 0;
    if (!dev->readonly_opens && !dev->control_open && !dev->exclusive_open) {
        gx_hook_device_closed(dev);
        gx_hook_callbacks_closed(dev);
        dev->grabbing = 0;
    }
    return GX_STATUS_SUCCESS;
}

GX_API int GXGetParentInterfaceFromDev(void *handle, void **iface)
{
    GX_LOCKED();
    gx_session *s;
    int st = gx_session_of(handle, &s);
    if (st)
        return st;
    if (!iface)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "Interface handle pointer is NULL");
    *iface = &s->dev->iface->map;
    return GX_STATUS_SUCCESS;
}

GX_API int GXGetLocalDeviceHandleFromDev(void *handle, void **local)
{
    GX_LOCKED();
    gx_session *s;
    int st = gx_session_of(handle, &s);
    if (st)
        return st;
    if (!local)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "Local device handle pointer is NULL");
    *local = &s->dev->local;
    return GX_STATUS_SUCCESS;
}

GX_API int GXGetInterfaceInfoByDeviceHandle(void *handle, GX_INTERFACE_SPECIAL_INFO *info)
{
    GX_LOCKED();
    gx_session *s;
    int st = gx_session_of(handle, &s);
    if (st)
        return st;
    if (!info)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "Interface info pointer is NULL");
    fill_interface_info(s->dev->iface, info);
    return GX_STATUS_SUCCESS;
}

GX_API int GXGetDataStreamNumFromDev(void *handle, uint32_t *num)
{
    GX_LOCKED();
    gx_session *s;
    int st = gx_session_of(handle, &s);
    if (st)
        return st;
    if (!num)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "Stream count pointer is NULL");
    *num = 1;
    return GX_STATUS_SUCCESS;
}

GX_API int GXGetDataStreamHandleFromDev(void *handle, uint32_t index, void **stream)
{
    GX_LOCKED();
    gx_session *s;
    int st = gx_session_of(handle, &s);
    if (st)
        return st;
    if (!stream)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "Stream handle pointer is NULL");
    if (index != 1)
        return gx_fail(GX_STATUS_OUT_OF_RANGE, "Device %s has no data stream %u", s->dev->sn, index);
    *stream = &s->dev->stream;
    return GX_STATUS_SUCCESS;
}
