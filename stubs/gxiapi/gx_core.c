/*
 * Stand-in for the camera driver: library start and stop, log type, last error, handles.
 * GXInitLib powers the simulated cameras up (gx_world_reset), so every start of the library
 * meets them in their starting state. The log type is a mask of the GX_LOG_TYPE_LIST bits
 * (0x00111111); other bits are refused. Nothing is logged anywhere.
 */
#include <stdarg.h>
#include <stdio.h>
#include <string.h>
#include "gx_stub.h"

#define LOG_TYPE_BITS 0x00111111u
#define LOG_TYPE_DEFAULT 0x00000111u

pthread_mutex_t gx_mutex = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
int gx_initialized;
static uint32_t log_type = LOG_TYPE_DEFAULT;

static __thread int last_status;
static __thread char last_text[512];

int gx_fail(int status, const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(last_text, sizeof last_text, fmt, ap);
    va_end(ap);
    last_status = status;
    return status;
}

__attribute__((weak)) void gx_hook_feature_changed(gx_nodemap *map, gx_feature *feature) {}
__attribute__((weak)) void gx_hook_device_closed(gx_device *dev) {}
__attribute__((weak)) void gx_hook_callbacks_closed(gx_device *dev) {}
__attribute__((weak)) void gx_hook_library_reset(void) {}

GX_API int GXInitLib(void)
{
    GX_LOCKED();
    if (!gx_initialized) {
        gx_hook_library_reset();
        gx_world_reset();
        log_type = LOG_TYPE_DEFAULT;
        gx_initialized = 1;
    }
    return GX_STATUS_SUCCESS;
}

GX_API int GXCloseLib(void)
{
    GX_LOCKED();
    GX_CHECK_INIT();
    gx_hook_library_reset();
    for (int i = 0; i < GX_SESSION_COUNT; i++)
        gx_sessions[i].magic = 0;
    gx_initialized = 0;
    return GX_STATUS_SUCCESS;
}

/* Copies as much of the text as *size bytes hold (ending in a zero) and sets *size to the
 * length the whole text needs. */
GX_API int GXGetLastError(int32_t *status, char *text, uint32_t *size)
{
    if (status)
        *status = last_status;
    if (size) {
        size_t need = strlen(last_text) + 1;
        if (text && *size > 0) {
            size_t n = need < *size ? need : *size;
            memcpy(text, last_text, n - 1);
            text[n - 1] = '\0';
        }
        *size = (uint32_t)need;
    }
    return GX_STATUS_SUCCESS;
}

GX_API int GXSetLogType(uint32_t type)
{
    GX_LOCKED();
    GX_CHECK_INIT();
    if (type & ~LOG_TYPE_BITS)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "Log type 0x%08X has bits that name no log level", type);
    log_type = type;
    return GX_STATUS_SUCCESS;
}

GX_API int GXGetLogType(uint32_t *type)
{
    GX_LOCKED();
    GX_CHECK_INIT();
    if (!type)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "Log type pointer is NULL");
    *type = log_type;
    return GX_STATUS_SUCCESS;
}

int gx_session_of(void *handle, gx_session **session)
{
    gx_session *s = handle;
    if (!gx_initialized)
        return gx_fail(GX_STATUS_NOT_INIT_API, "The library is not initialized");
    if (s < gx_sessions || s >= gx_sessions + GX_SESSION_COUNT || s->magic != GX_SESSION_MAGIC)
        return gx_fail(GX_STATUS_INVALID_HANDLE, "Invalid device handle");
    if (s->dev->offline)
        return gx_fail(GX_STATUS_OFFLINE, "Device %s is offline", s->dev->sn);
    *session = s;
    return GX_STATUS_SUCCESS;
}

static int is_open(gx_device *dev)
{
    return dev->readonly_opens || dev->control_open || dev->exclusive_open;
}

int gx_port_of(void *handle, gx_nodemap **map)
{
    if (!gx_initialized)
        return gx_fail(GX_STATUS_NOT_INIT_API, "The library is not initialized");
    if (!handle)
        return gx_fail(GX_STATUS_INVALID_HANDLE, "Invalid handle");
    gx_session *s = handle;
    if (s >= gx_sessions && s < gx_sessions + GX_SESSION_COUNT) {
        int st = gx_session_of(handle, &s);
        if (st)
            return st;
        *map = &s->dev->remote;
        return GX_STATUS_SUCCESS;
    }
    gx_nodemap *m = handle;
    if (m->magic != GX_NODEMAP_MAGIC)
        return gx_fail(GX_STATUS_INVALID_HANDLE, "Invalid handle");
    if (m->dev && !is_open(m->dev))
        return gx_fail(GX_STATUS_INVALID_HANDLE, "Device %s is closed", m->dev->sn);
    if (m->dev && m->dev->offline)
        return gx_fail(GX_STATUS_OFFLINE, "Device %s is offline", m->dev->sn);
    *map = m;
    return GX_STATUS_SUCCESS;
}

int gx_device_of(void *handle, gx_device **dev)
{
    gx_nodemap *map;
    int st = gx_port_of(handle, &map);
    if (st)
        return st;
    if (!map->dev)
        return gx_fail(GX_STATUS_INVALID_HANDLE, "Handle is not a device's");
    *dev = map->dev;
    return GX_STATUS_SUCCESS;
}
