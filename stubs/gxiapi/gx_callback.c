/*
 * Stand-in for the camera driver: feature change callbacks.
 *
 * GXRegisterFeatureCallbackByString(port, user, cb, name, &handle) registers cb for the feature of
 * that name on the port's node map (a device handle stands for its remote device). An unknown name
 * is NOT_IMPLEMENTED, a NULL callback or handle pointer INVALID_PARAMETER, a 65th registration at
 * once ERROR. Handles are never reused.
 *
 * Every accepted write of that feature on that node map (a set, a command, a feature load or a
 * configuration import) then calls cb(name, user) in the writing thread, after the call has let
 * go of gx_mutex and before it returns; a call that writes a feature more than once calls each
 * callback once. A callback may call the library, writes included (their callbacks run within).
 *
 * GXUnregisterFeatureCallbackByString(port, name, handle) refuses (INVALID_HANDLE) a handle that
 * is no live registration for that name on that node map. Once it returns, the callback is not
 * called again (one that another thread is already running is not waited for). The callbacks of a
 * camera's node maps go when its last open closes; a node map set up anew (a camera's power-up,
 * the library's start, gx_nodemap_init) has none.
 */
#include <string.h>
#include "gx_stub.h"

#define CALLBACK_MAX 64

typedef void (*feature_cb)(const char *name, void *user);

typedef struct {
    uint64_t id;            /* 0: free */
    gx_nodemap *map;
    const char *name;       /* the feature's own name, which lives as long as the library */
    feature_cb cb;
    void *user;
} registration;

static registration regs[CALLBACK_MAX];
static uint64_t last_id;

/* This thread's calls, queued under gx_mutex, waiting for gx_callbacks_run. Each registration is
 * queued at most once, so CALLBACK_MAX entries suffice. */
typedef struct {
    uint64_t id;
    feature_cb cb;
    const char *name;
    void *user;
} pending_call;

static __thread pending_call pending[CALLBACK_MAX];
static __thread int npending;

static registration *find(uint64_t id)
{
    for (int i = 0; id && i < CALLBACK_MAX; i++)
        if (regs[i].id == id)
            return &regs[i];
    return NULL;
}

void gx_hook_feature_changed(gx_nodemap *map, gx_feature *feature)
{
    for (registration *r = regs; r < regs + CALLBACK_MAX; r++) {
        if (!r->id || r->map != map || strcmp(r->name, feature->name) != 0)
            continue;
        int queued = 0;
        for (int k = 0; k < npending && !queued; k++)
            queued = pending[k].id == r->id;
        if (!queued && npending < CALLBACK_MAX)
            pending[npending++] = (pending_call){ r->id, r->cb, r->name, r->user };
    }
}

int gx_callbacks_run(int status)
{
    pending_call calls[CALLBACK_MAX];
    int n = npending;
    memcpy(calls, pending, sizeof *calls * n);
    npending = 0;
    for (int i = 0; i < n; i++) {
        int live;
        {
            GX_LOCKED();
            live = find(calls[i].id) != NULL;
        }
        if (live)
            calls[i].cb(calls[i].name, calls[i].user);
    }
    return status;
}

void gx_callbacks_forget(gx_nodemap *map)
{
    GX_LOCKED();
    for (registration *r = regs; r < regs + CALLBACK_MAX; r++)
        if (r->map == map)
            r->id = 0;
}

void gx_hook_callbacks_closed(gx_device *dev)
{
    GX_LOCKED();
    for (registration *r = regs; r < regs + CALLBACK_MAX; r++)
        if (r->id && r->map->dev == dev)
            r->id = 0;
}

GX_API int GXRegisterFeatureCallbackByString(void *port, void *user, feature_cb cb, const char *name, void **handle)
{
    GX_LOCKED();
    gx_nodemap *map;
    int st = gx_port_of(port, &map);
    if (st)
        return st;
    if (!cb || !handle)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "Callback or handle pointer is NULL");
    gx_feature *f = gx_find(map, name);
    if (!f)
        return gx_fail(GX_STATUS_NOT_IMPLEMENTED, "Feature '%s' is not implemented", name ? name : "(null)");
    registration *r = NULL;
    for (int i = 0; i < CALLBACK_MAX && !r; i++)
        if (!regs[i].id)
            r = &regs[i];
    if (!r)
        return gx_fail(GX_STATUS_ERROR, "Too many feature callbacks (%d)", CALLBACK_MAX);
    *r = (registration){ ++last_id, map, f->name, cb, user };
    *handle = (void *)(uintptr_t)r->id;
    return GX_STATUS_SUCCESS;
}

GX_API int GXUnregisterFeatureCallbackByString(void *port, const char *name, void *handle)
{
    GX_LOCKED();
    gx_nodemap *map;
    int st = gx_port_of(port, &map);
    if (st)
        return st;
    registration *r = find((uintptr_t)handle);
    if (!r || r->map != map || !name || strcmp(r->name, name) != 0)
        return gx_fail(GX_STATUS_INVALID_HANDLE, "No callback %p for '%s' on this node map", handle, name ? name : "(null)");
    r->id = 0;
    return GX_STATUS_SUCCESS;
}
