/*
 * Stand-in for the camera driver (libGxIAPI): shared declarations.
 *
 * A plain replacement, written from the callers in src/ (GxIAPI.cs and its users), for a driver
 * and two simulated cameras; see gx_world.c for the fixed device set. No network traffic is ever
 * sent: every simulated address lies in 127.0.0.0/8.
 *
 * Handles: a device handle (from GXOpenDevice) points to a gx_session; every other handle
 * (local device, interface, data stream, chunk data) points to a gx_nodemap. Feature calls take
 * either: a session stands for its camera's remote node map.
 *
 * Every exported function takes the one recursive lock gx_mutex (GX_LOCKED), returns a
 * GX_STATUS code and records a failure for GXGetLastError (gx_fail). The last error is kept per
 * thread.
 */
#ifndef GX_STUB_H
#define GX_STUB_H

#include <pthread.h>
#include <stdint.h>
#include <stddef.h>

#define GX_API __attribute__((visibility("default")))

/* GX_STATUS_LIST */
enum {
    GX_STATUS_SUCCESS = 0,
    GX_STATUS_ERROR = -1,
    GX_STATUS_NOT_FOUND_DEVICE = -3,
    GX_STATUS_OFFLINE = -4,
    GX_STATUS_INVALID_PARAMETER = -5,
    GX_STATUS_INVALID_HANDLE = -6,
    GX_STATUS_INVALID_CALL = -7,
    GX_STATUS_INVALID_ACCESS = -8,
    GX_STATUS_ERROR_TYPE = -10,
    GX_STATUS_OUT_OF_RANGE = -11,
    GX_STATUS_NOT_IMPLEMENTED = -12,
    GX_STATUS_NOT_INIT_API = -13,
    GX_STATUS_TIMEOUT = -14,
};

/* GX_FEATURE_TYPE, GX_NODE_ACCESS_MODE */
enum { FT_INT = 1, FT_FLOAT, FT_ENUM, FT_BOOL, FT_STRING, FT_BUFFER, FT_COMMAND };
enum { AM_NI = 0, AM_WO = 1, AM_RO = 2, AM_RW = 3 };
/* GX_DEVICE_CLASS_LIST, GX_ACCESS_STATUS, GX_ACCESS_MODE, GX_OPEN_MODE, GX_TL_TYPE_LIST */
enum { CLASS_GEV = 2, CLASS_U3V = 3 };
enum { ACCESS_STATUS_READWRITE = 1, ACCESS_STATUS_READONLY = 2, ACCESS_STATUS_NOACCESS = 3 };
enum { ACCESS_READONLY = 2, ACCESS_CONTROL = 3, ACCESS_EXCLUSIVE = 4 };
enum { OPEN_SN = 0, OPEN_IP = 1, OPEN_MAC = 2, OPEN_USERID = 3 };
enum { TL_GEV = 0x1, TL_U3V = 0x2 };
/* GX_PIXEL_FORMAT_ENTRY: the formats the simulated cameras deliver */
enum {
    PF_MONO8 = 0x01080001, PF_MONO12 = 0x01100005, PF_MONO12_PACKED = 0x010C0006,
    PF_BAYER_RG8 = 0x01080009, PF_BAYER_RG12 = 0x01100011,
    PF_RGB8 = 0x02180014, PF_BGR8 = 0x02180015,
};

#define GX_STRING_MAX 256
#define GX_REGISTER_MAX 64
#define GX_PORT_SIZE 4096               /* bytes of a camera's register memory (gx_port.c) */

typedef struct gx_enum_entry {
    const char *name;
    int64_t value;
} gx_enum_entry;

struct gx_nodemap;

/* One feature: a type, an access mode and a value (the fields of its type). */
typedef struct gx_feature {
    const char *name;
    int type;
    int access;
    int64_t i, imin, imax, iinc;        /* FT_INT; FT_BOOL as 0/1; FT_ENUM the current value */
    double f, fmin, fmax, finc;         /* FT_FLOAT */
    int finc_valid;
    const char *unit;
    const gx_enum_entry *entries;       /* FT_ENUM, ended by a NULL name */
    char s[GX_STRING_MAX];              /* FT_STRING value ... */
    int64_t smax;                       /* ... and its maximum length */
    uint8_t reg[GX_REGISTER_MAX];       /* FT_BUFFER bytes ... */
    uint64_t reglen;                    /* ... and length */
    int locked_while_grabbing;          /* refused while the camera grabs */
    void (*execute)(struct gx_nodemap *map);   /* FT_COMMAND */
} gx_feature;

enum { MAP_REMOTE = 1, MAP_LOCAL, MAP_INTERFACE, MAP_STREAM, MAP_CHUNK };

#define GX_NODEMAP_MAGIC 0x4E4F4445u
#define GX_SESSION_MAGIC 0x53455353u
#define GX_MAX_FEATURES 40

typedef struct gx_nodemap {
    uint32_t magic;
    int kind;
    struct gx_device *dev;              /* owning camera; NULL for an interface */
    gx_feature features[GX_MAX_FEATURES];
    int count;
} gx_nodemap;

typedef struct gx_interface {
    int tl_type;
    const char *model, *id, *display_name, *sn, *description;
    uint32_t ip, mask, gateway;         /* host byte order */
    uint64_t mac;
    int listed;                         /* found by the last enumeration */
    gx_nodemap map;
} gx_interface;

typedef struct gx_device {
    int index;
    int dev_class;
    gx_interface *iface;
    const char *vendor, *model, *sn, *display_name, *device_id, *manufacturer_info, *version;
    uint64_t mac;
    int listed;                         /* found by the last enumeration */
    int offline;
    int grabbing;
    int readonly_opens, control_open, exclusive_open;
    uint32_t ip, mask, gateway;         /* persistent configuration: the power-up address (GigE) ... */
    char user_id[GX_STRING_MAX];        /* ... and DeviceUserID (gx_gige.c) */
    gx_nodemap remote, local, stream;
    uint8_t port[GX_PORT_SIZE];         /* register memory, zero at power-up */
} gx_device;

/* An open of a camera; GXOpenDevice hands out a pointer to one as the device handle. */
typedef struct gx_session {
    uint32_t magic;
    gx_device *dev;
    int access_mode;
} gx_session;

#define GX_DEVICE_COUNT 2
#define GX_INTERFACE_COUNT 2
#define GX_SESSION_COUNT 16
extern gx_device gx_devices[GX_DEVICE_COUNT];
extern gx_interface gx_interfaces[GX_INTERFACE_COUNT];
extern gx_session gx_sessions[GX_SESSION_COUNT];

extern pthread_mutex_t gx_mutex;
extern int gx_initialized;

static inline void gx_unlock_on_exit(int *unused) { pthread_mutex_unlock(&gx_mutex); }
/* Takes gx_mutex until the end of the enclosing block. */
#define GX_LOCKED() \
    pthread_mutex_lock(&gx_mutex); \
    int gx_guard __attribute__((cleanup(gx_unlock_on_exit), unused)) = 0

/* Records status and text as this thread's last error and returns status. */
int gx_fail(int status, const char *fmt, ...) __attribute__((format(printf, 2, 3)));
#define GX_CHECK_INIT() \
    do { if (!gx_initialized) return gx_fail(GX_STATUS_NOT_INIT_API, "The library is not initialized"); } while (0)

/* Handle decoding; each records the error when it fails. */
int gx_session_of(void *handle, gx_session **session);    /* an open, online camera */
int gx_device_of(void *handle, gx_device **dev);          /* session, or a node map of a camera */
int gx_port_of(void *handle, gx_nodemap **map);           /* any node map, or a session's remote map */

/* Node maps (gx_nodemap.c). */
gx_feature *gx_find(gx_nodemap *map, const char *name);
int64_t gx_int(gx_nodemap *map, const char *name);        /* INT, BOOL or ENUM value, 0 if absent */
void gx_set_int(gx_nodemap *map, const char *name, int64_t value);
void gx_set_string(gx_nodemap *map, const char *name, const char *value);
void gx_nodemap_init(gx_nodemap *map, int kind, gx_device *dev, const gx_feature *features, int count);
/* A value as text (feature files), and a write of such text by the feature rules (or, with write
 * 0, only the checks). The caller holds gx_mutex. */
int gx_value_text(const gx_feature *f, char *buf, size_t size);
int gx_set_text(gx_nodemap *map, const char *name, const char *text, int write);

/* Feature callbacks (gx_callback.c): gx_hook_feature_changed queues them for the writing thread,
 * which runs them with gx_callbacks_run(status) once it has let go of gx_mutex (returns status);
 * gx_callbacks_forget drops a node map's callbacks when it is set up anew. */
int gx_callbacks_run(int status);
void gx_callbacks_forget(gx_nodemap *map);

/* The simulated world (gx_world.c): every camera back in its power-up state. */
void gx_world_reset(void);
void gx_device_powerup(gx_device *dev);
void gx_device_factory_config(gx_device *dev);
void gx_ip_string(uint32_t ip, char *buf, size_t size);
void gx_mac_string(uint64_t mac, char *buf, size_t size);

/*
 * Hooks into the other parts, each a weak no-op unless a part defines it:
 * a feature changed (feature callbacks), a camera's last open closed, the library starts or stops.
 */
void gx_hook_feature_changed(gx_nodemap *map, gx_feature *feature);
void gx_hook_device_closed(gx_device *dev);
void gx_hook_callbacks_closed(gx_device *dev);
void gx_hook_library_reset(void);

#endif
