/*
 * Stand-in for the camera driver: data streams and frames (grabbing by polling, by buffer queue
 * and by callback, user buffers, chunk data).
 *
 * Frame rule (a test predicts every byte from it):
 * - Frame IDs rise by 1 for every frame a camera sends, starting at 1 when the library starts
 *   (GXInitLib).
 * - For frame ID n, sample(x, y, n) = (67*x + 131*y + 29*n) mod 2^d, with d = 12 for Mono12,
 *   BayerRG12 and Mono12Packed, else 8. Pixels run left to right, rows top to bottom.
 * - Mono8, BayerRG8: one byte per pixel. Mono12, BayerRG12: one little-endian 16-bit word per
 *   pixel. Mono12Packed: two pixels p0, p1 in 3 bytes: B0 = p0 >> 4,
 *   B1 = (p0 & 0xF) | ((p1 & 0xF) << 4), B2 = p1 >> 4.
 * - RGB8, BGR8: three bytes per pixel, R = sample8, G = (sample8 + 85) mod 256,
 *   B = (sample8 + 170) mod 256, stored R,G,B for RGB8 and B,G,R for BGR8.
 * - Payload size = Width*Height*bits-per-pixel/8 (bits 16-23 of PixelFormat: packed 12 bits
 *   count as 12). Width, Height and PixelFormat are read at GXStartGrab (they cannot change while
 *   grabbing). Every frame has status 0 (success), offsets 0, nBufID = its buffer's index.
 * - Timing: a frame takes the camera's ExposureTime (read for each frame), at least 1 ms. The
 *   first frame is sent one frame time after GXStartGrab, each next one a frame time after the
 *   one before. A frame is sent only into a free buffer: while none is free the camera waits
 *   and sends as soon as one is, so no frame is lost (FlushQueue and StopGrab discard waiting
 *   ones). An offline camera sends nothing until it is back online; a camera reset ends the
 *   grab.
 * - Timestamp: the camera clock (CLOCK_MONOTONIC, in ns, the clock TimestampLatch reads) when the
 *   frame is sent; consecutive frames lie at least a frame time apart.
 * - Each frame sent queues one event (gx_event.c).
 *
 * Buffers: GXStartGrab sets up a pool of the registered user buffers (in registration order),
 * then GXSetAcqusitionBufferNumber driver buffers (1..64, 5 at power-up);
 * StreamAnnouncedBufferCount = driver buffers + registered buffers. Frames go into free buffers
 * in the order they became free and wait in the order sent. A frame in a user buffer carries
 * that buffer's user parameter (driver buffers: 0). GXGetImage copies the oldest waiting frame
 * into the caller's buffer (payload bytes) and frees its buffer; GXDQBuf hands out the oldest
 * waiting frame's GX_FRAME_BUFFER until GXQBuf takes it back. Both wait up to the timeout (ms),
 * then fail with TIMEOUT; both are refused (INVALID_CALL) when not grabbing or while a capture
 * callback is registered. GXFlushQueue frees the waiting frames; GXStopGrab frees every buffer.
 * Driver buffer memory stays allocated until a later StartGrab needs it larger, or the library
 * stops. Registering and unregistering user buffers is refused while grabbing (INVALID_CALL);
 * at most 16; one smaller than the payload makes GXStartGrab fail (INVALID_PARAMETER).
 *
 * Capture callback: while one is registered (at any time), each frame sent goes to it on the
 * stand-in's grab thread, with the registered user parameter, instead of into the queue; its
 * buffer is free again when the callback returns. Unregistering waits for a running callback
 * (unless called from it). No callback runs while gx_mutex is held.
 *
 * Chunk data: a frame sent while ChunkModeActive is true carries a chunk node map (MAP_CHUNK)
 * with ChunkFrameID and ChunkTimestamp (INT, RO); otherwise its handle is 0. The map stays valid
 * while the frame's buffer is handed out (DQBuf until QBuf) or its callback runs; a GetImage
 * frame's map stays valid until that camera's next GetImage.
 *
 * GXGetOptimalPacketSize: GigE cameras only (others NOT_IMPLEMENTED). The simulated GigE link
 * carries packets of up to 8192 bytes; the result is that, held to GevSCPSPacketSize's range and
 * rounded down onto its increment.
 *
 * Every call accepts the device (session) handle or the stream handle. Waits use a condition
 * variable on gx_mutex, which the exported calls hold once.
 */
#include <errno.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include "gx_stub.h"

typedef struct {
    uint64_t frame_id, timestamp, buf_id, img_buf;
    int32_t status;
    uint32_t width, height, pixel_format, img_size, offset_x, offset_y;
    void *user_param;
    uint64_t chunk;
    uint32_t reserved[21];
} GX_FRAME_BUFFER;

typedef struct {
    int32_t status;
    void *img_buf;
    int32_t width, height, pixel_format, img_size;
    uint64_t frame_id, timestamp;
    void *user_param;
    uint64_t chunk;
} GX_FRAME_DATA;

typedef struct {
    void *user_param;
    int32_t status;
    const void *img_buf;
    int32_t img_size, width, height, pixel_format;
    uint64_t frame_id, timestamp, chunk;
    int32_t reserved[64];
} GX_FRAME_CALLBACK_PARAM;

_Static_assert(sizeof(GX_FRAME_BUFFER) == 168 && sizeof(GX_FRAME_DATA) == 64 && sizeof(GX_FRAME_CALLBACK_PARAM) == 320,
               "frame structs must match GxTypes.cs");

typedef void (*capture_fn)(GX_FRAME_CALLBACK_PARAM *frame);

#define DRIVER_BUFFERS_MAX 64
#define USER_BUFFERS_MAX 16
#define SLOTS_MAX (DRIVER_BUFFERS_MAX + USER_BUFFERS_MAX)
#define LINK_PACKET_MAX 8192
#define MIN_FRAME_NS 1000000LL

enum { SLOT_FREE, SLOT_WAITING, SLOT_OUT, SLOT_CALLBACK };

typedef struct {
    GX_FRAME_BUFFER fb;                 /* first: DQBuf hands out its address */
    gx_nodemap chunk;
    int state;
    uint64_t order;                     /* when it became free, or when its frame was sent */
    uint8_t *img;
} gx_slot;

typedef struct {
    gx_slot slots[SLOTS_MAX];
    int nslots;
    uint64_t order, next_id;
    uint8_t *driver_mem[DRIVER_BUFFERS_MAX];
    size_t driver_cap[DRIVER_BUFFERS_MAX];
    int buffer_number;
    struct { void *buf; uint32_t size; void *param; } user[USER_BUFFERS_MAX];
    int nuser;
    capture_fn callback;
    void *callback_param;
    int in_callback;
    pthread_t thread;
    int thread_live, run;
    unsigned gen;
    uint32_t width, height, payload;
    int64_t format;
    gx_nodemap image_chunk;             /* the chunk data of the last GetImage frame */
} gx_stream;

static gx_stream streams[GX_DEVICE_COUNT];
static pthread_cond_t cond;             /* any change a waiter may wait for */
static __thread int on_grab_thread;

void gx_event_frame_sent(gx_device *dev);
void gx_event_device_closed(gx_device *dev);
void gx_event_library_reset(void);

__attribute__((constructor)) static void stream_init(void)
{
    pthread_condattr_t attr;
    pthread_condattr_init(&attr);
    pthread_condattr_setclock(&attr, CLOCK_MONOTONIC);
    pthread_cond_init(&cond, &attr);
    pthread_condattr_destroy(&attr);
}

static int64_t now_ns(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (int64_t)ts.tv_sec * 1000000000 + ts.tv_nsec;
}

static struct timespec at_ns(int64_t ns)
{
    return (struct timespec){ .tv_sec = ns / 1000000000, .tv_nsec = ns % 1000000000 };
}

static uint32_t sample(uint32_t x, uint32_t y, uint64_t n, int bits)
{
    return (uint32_t)((67ull * x + 131ull * y + 29ull * n) & ((1ull << bits) - 1));
}

static void fill_image(uint8_t *p, uint32_t w, uint32_t h, int64_t format, uint64_t n)
{
    for (uint32_t y = 0; y < h; y++) {
        for (uint32_t x = 0; x < w; x++) {
            uint32_t s;
            switch (format) {
            case PF_MONO12: case PF_BAYER_RG12:
                s = sample(x, y, n, 12);
                *p++ = (uint8_t)s;
                *p++ = (uint8_t)(s >> 8);
                break;
            case PF_MONO12_PACKED:      /* widths are even: a pair never spans two rows */
                s = sample(x, y, n, 12);
                if (x % 2 == 0) {
                    p[0] = (uint8_t)(s >> 4);
                    p[1] = (uint8_t)(s & 0xF);
                } else {
                    p[1] |= (uint8_t)((s & 0xF) << 4);
                    p[2] = (uint8_t)(s >> 4);
                    p += 3;
                }
                break;
            case PF_RGB8: case PF_BGR8:
                s = sample(x, y, n, 8);
                p[format == PF_RGB8 ? 0 : 2] = (uint8_t)s;
                p[1] = (uint8_t)(s + 85);
                p[format == PF_RGB8 ? 2 : 0] = (uint8_t)(s + 170);
                p += 3;
                break;
            default:
                *p++ = (uint8_t)sample(x, y, n, 8);
            }
        }
    }
}

static uint64_t payload_of(gx_device *dev, uint32_t *w, uint32_t *h, int64_t *format)
{
    *w = (uint32_t)gx_int(&dev->remote, "Width");
    *h = (uint32_t)gx_int(&dev->remote, "Height");
    *format = gx_int(&dev->remote, "PixelFormat");
    return (uint64_t)*w * *h * ((*format >> 16) & 0xFF) / 8;
}

static void announce(gx_device *dev)
{
    gx_stream *s = &streams[dev->index];
    gx_set_int(&dev->stream, "StreamAnnouncedBufferCount", s->buffer_number + s->nuser);
}

static void chunk_init(gx_nodemap *map, gx_device *dev, uint64_t id, uint64_t timestamp)
{
    const gx_feature f[] = {
        { .name = "ChunkFrameID", .type = FT_INT, .access = AM_RO, .i = (int64_t)id, .imax = INT64_MAX, .iinc = 1 },
        { .name = "ChunkTimestamp", .type = FT_INT, .access = AM_RO, .i = (int64_t)timestamp, .imax = INT64_MAX, .iinc = 1 },
    };
    gx_nodemap_init(map, MAP_CHUNK, dev, f, 2);
}

static void free_slot(gx_stream *s, gx_slot *slot)
{
    slot->state = SLOT_FREE;
    slot->order = ++s->order;
    slot->chunk.magic = 0;
    pthread_cond_broadcast(&cond);
}

/* The slot in that state with the lowest order, or NULL. */
static gx_slot *oldest(gx_stream *s, int state)
{
    gx_slot *best = NULL;
    for (int i = 0; i < s->nslots; i++)
        if (s->slots[i].state == state && (!best || s->slots[i].order < best->order))
            best = &s->slots[i];
    return best;
}

static int64_t frame_ns(gx_device *dev)
{
    gx_feature *f = gx_find(&dev->remote, "ExposureTime");
    int64_t ns = f ? (int64_t)(f->f * 1000) : 0;
    return ns < MIN_FRAME_NS ? MIN_FRAME_NS : ns;
}

static void send_frame(gx_device *dev, gx_stream *s, gx_slot *slot, int64_t timestamp)
{
    uint64_t n = s->next_id++;
    GX_FRAME_BUFFER *fb = &slot->fb;
    fill_image(slot->img, s->width, s->height, s->format, n);
    fb->frame_id = n;
    fb->timestamp = (uint64_t)timestamp;
    fb->img_buf = (uint64_t)(uintptr_t)slot->img;
    fb->status = 0;
    fb->width = s->width;
    fb->height = s->height;
    fb->pixel_format = (uint32_t)s->format;
    fb->img_size = s->payload;
    fb->chunk = 0;
    if (gx_int(&dev->remote, "ChunkModeActive")) {
        chunk_init(&slot->chunk, dev, n, fb->timestamp);
        fb->chunk = (uint64_t)(uintptr_t)&slot->chunk;
    }
    slot->order = ++s->order;
    gx_event_frame_sent(dev);
}

static void deliver(gx_stream *s, gx_slot *slot)
{
    GX_FRAME_CALLBACK_PARAM p = {
        .user_param = s->callback_param, .status = slot->fb.status, .img_buf = slot->img,
        .img_size = (int32_t)slot->fb.img_size, .width = (int32_t)slot->fb.width,
        .height = (int32_t)slot->fb.height, .pixel_format = (int32_t)slot->fb.pixel_format,
        .frame_id = slot->fb.frame_id, .timestamp = slot->fb.timestamp, .chunk = slot->fb.chunk,
    };
    capture_fn fn = s->callback;
    slot->state = SLOT_CALLBACK;
    s->in_callback = 1;
    pthread_mutex_unlock(&gx_mutex);
    fn(&p);
    pthread_mutex_lock(&gx_mutex);
    s->in_callback = 0;
    free_slot(s, slot);
}

/* The camera: sends frames while its run (generation) lasts. */
static void *grab_thread(void *arg)
{
    gx_device *dev = arg;
    gx_stream *s = &streams[dev->index];
    on_grab_thread = 1;
    pthread_mutex_lock(&gx_mutex);
    unsigned gen = s->gen;
    int64_t next = now_ns() + frame_ns(dev);
    while (s->run && s->gen == gen && dev->grabbing) {
        int64_t t = now_ns();
        gx_slot *slot = dev->offline ? NULL : oldest(s, SLOT_FREE);
        if (!slot || t < next) {
            struct timespec until = at_ns(t < next ? next : t + MIN_FRAME_NS);
            pthread_cond_timedwait(&cond, &gx_mutex, &until);
            continue;
        }
        send_frame(dev, s, slot, t);
        next = t + frame_ns(dev);
        if (s->callback) {
            deliver(s, slot);
        } else {
            slot->state = SLOT_WAITING;
            pthread_cond_broadcast(&cond);
        }
    }
    pthread_mutex_unlock(&gx_mutex);
    return NULL;
}

/* Stops the camera's frames and frees every buffer; called with gx_mutex held once. */
static void stop_grab(gx_device *dev)
{
    gx_stream *s = &streams[dev->index];
    dev->grabbing = 0;
    s->run = 0;
    for (int i = 0; i < s->nslots; i++)
        if (s->slots[i].state != SLOT_CALLBACK)
            free_slot(s, &s->slots[i]);
    pthread_cond_broadcast(&cond);
    if (!s->thread_live)
        return;
    s->thread_live = 0;
    if (on_grab_thread && pthread_equal(s->thread, pthread_self())) {
        pthread_detach(s->thread);
        return;
    }
    pthread_mutex_unlock(&gx_mutex);
    pthread_join(s->thread, NULL);
    pthread_mutex_lock(&gx_mutex);
}

/* Decodes the handle into its camera and stream. */
static int stream_of(void *handle, gx_device **dev, gx_stream **s)
{
    int st = gx_device_of(handle, dev);
    if (st)
        return st;
    *s = &streams[(*dev)->index];
    return GX_STATUS_SUCCESS;
}

GX_API int GXStartGrab(void *handle)
{
    GX_LOCKED();
    gx_device *dev;
    gx_stream *s;
    int st = stream_of(handle, &dev, &s);
    if (st)
        return st;
    if (dev->grabbing)
        return gx_fail(GX_STATUS_INVALID_CALL, "Device %s is already grabbing", dev->sn);
    if (s->in_callback)
        return gx_fail(GX_STATUS_INVALID_CALL, "The capture callback of the last grab has not returned");
    if (s->thread_live)                 /* the thread of a grab a camera reset ended */
        stop_grab(dev);
    if (dev->grabbing)
        return gx_fail(GX_STATUS_INVALID_CALL, "Device %s is already grabbing", dev->sn);
    uint64_t payload = payload_of(dev, &s->width, &s->height, &s->format);
    for (int i = 0; i < s->nuser; i++)
        if (s->user[i].size < payload)
            return gx_fail(GX_STATUS_INVALID_PARAMETER, "Registered buffer %d holds %u bytes, the payload is %llu",
                           i, s->user[i].size, (unsigned long long)payload);
    for (int i = 0; i < s->buffer_number; i++) {
        if (s->driver_cap[i] < payload) {
            uint8_t *mem = realloc(s->driver_mem[i], payload);
            if (!mem)
                return gx_fail(GX_STATUS_ERROR, "Out of memory for %llu-byte buffers", (unsigned long long)payload);
            s->driver_mem[i] = mem;
            s->driver_cap[i] = payload;
        }
    }
    s->payload = (uint32_t)payload;
    announce(dev);
    s->nslots = s->nuser + s->buffer_number;
    for (int i = 0; i < s->nslots; i++) {
        gx_slot *slot = &s->slots[i];
        memset(&slot->fb, 0, sizeof slot->fb);
        slot->fb.buf_id = (uint64_t)i;
        slot->img = i < s->nuser ? s->user[i].buf : s->driver_mem[i - s->nuser];
        slot->fb.user_param = i < s->nuser ? s->user[i].param : NULL;
        free_slot(s, slot);
    }
    s->gen++;
    s->run = 1;
    dev->grabbing = 1;
    if (pthread_create(&s->thread, NULL, grab_thread, dev) != 0) {
        s->run = 0;
        dev->grabbing = 0;
        return gx_fail(GX_STATUS_ERROR, "Cannot start the grab thread");
    }
    s->thread_live = 1;
    return GX_STATUS_SUCCESS;
}

GX_API int GXStopGrab(void *handle)
{
    GX_LOCKED();
    gx_device *dev;
    gx_stream *s;
    int st = stream_of(handle, &dev, &s);
    if (st)
        return st;
    if (!dev->grabbing)
        return gx_fail(GX_STATUS_INVALID_CALL, "Device %s is not grabbing", dev->sn);
    stop_grab(dev);
    return GX_STATUS_SUCCESS;
}

GX_API int GXGetPayLoadSize(void *handle, uint32_t *size)
{
    GX_LOCKED();
    gx_device *dev;
    gx_stream *s;
    int st = stream_of(handle, &dev, &s);
    if (st)
        return st;
    if (!size)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "Payload size pointer is NULL");
    uint32_t w, h;
    int64_t format;
    *size = (uint32_t)payload_of(dev, &w, &h, &format);
    return GX_STATUS_SUCCESS;
}

GX_API int GXSetAcqusitionBufferNumber(void *handle, uint64_t number)
{
    GX_LOCKED();
    gx_device *dev;
    gx_stream *s;
    int st = stream_of(handle, &dev, &s);
    if (st)
        return st;
    if (dev->grabbing)
        return gx_fail(GX_STATUS_INVALID_CALL, "The buffer number cannot change while grabbing");
    if (number < 1 || number > DRIVER_BUFFERS_MAX)
        return gx_fail(GX_STATUS_OUT_OF_RANGE, "Buffer number %llu is out of 1..%d", (unsigned long long)number, DRIVER_BUFFERS_MAX);
    s->buffer_number = (int)number;
    announce(dev);
    return GX_STATUS_SUCCESS;
}

GX_API int GXGetOptimalPacketSize(void *handle, uint32_t *size)
{
    GX_LOCKED();
    gx_device *dev;
    gx_stream *s;
    int st = stream_of(handle, &dev, &s);
    if (st)
        return st;
    gx_feature *f = gx_find(&dev->remote, "GevSCPSPacketSize");
    if (dev->dev_class != CLASS_GEV || !f)
        return gx_fail(GX_STATUS_NOT_IMPLEMENTED, "Device %s has no packet size", dev->sn);
    if (!size)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "Packet size pointer is NULL");
    int64_t v = LINK_PACKET_MAX < f->imax ? LINK_PACKET_MAX : f->imax;
    v = v < f->imin ? f->imin : v;
    *size = (uint32_t)(v - (v - f->imin) % f->iinc);
    return GX_STATUS_SUCCESS;
}

GX_API int GXFlushQueue(void *handle)
{
    GX_LOCKED();
    gx_device *dev;
    gx_stream *s;
    int st = stream_of(handle, &dev, &s);
    if (st)
        return st;
    for (gx_slot *slot; (slot = oldest(s, SLOT_WAITING));)
        free_slot(s, slot);
    return GX_STATUS_SUCCESS;
}

/* Waits up to timeout ms for the oldest waiting frame. */
static int wait_frame(gx_device *dev, gx_stream *s, uint32_t timeout, gx_slot **out)
{
    if (s->callback)
        return gx_fail(GX_STATUS_INVALID_CALL, "A capture callback is registered on device %s", dev->sn);
    struct timespec until = at_ns(now_ns() + (int64_t)timeout * 1000000);
    unsigned gen = s->gen;
    for (int timed_out = 0;; timed_out = pthread_cond_timedwait(&cond, &gx_mutex, &until) == ETIMEDOUT) {
        if (!dev->grabbing || s->gen != gen)
            return gx_fail(GX_STATUS_INVALID_CALL, "Device %s is not grabbing", dev->sn);
        if (dev->offline)
            return gx_fail(GX_STATUS_OFFLINE, "Device %s is offline", dev->sn);
        if ((*out = oldest(s, SLOT_WAITING)))
            return GX_STATUS_SUCCESS;
        if (timed_out)
            return gx_fail(GX_STATUS_TIMEOUT, "No frame from device %s within %u ms", dev->sn, timeout);
    }
}

GX_API int GXGetImage(void *handle, GX_FRAME_DATA *frame, uint32_t timeout)
{
    GX_LOCKED();
    gx_device *dev;
    gx_stream *s;
    gx_slot *slot;
    int st = stream_of(handle, &dev, &s);
    if (st)
        return st;
    if (!frame || !frame->img_buf)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "Frame or its image buffer is NULL");
    if ((st = wait_frame(dev, s, timeout, &slot)))
        return st;
    GX_FRAME_BUFFER *fb = &slot->fb;
    memcpy(frame->img_buf, slot->img, fb->img_size);
    frame->status = fb->status;
    frame->width = (int32_t)fb->width;
    frame->height = (int32_t)fb->height;
    frame->pixel_format = (int32_t)fb->pixel_format;
    frame->img_size = (int32_t)fb->img_size;
    frame->frame_id = fb->frame_id;
    frame->timestamp = fb->timestamp;
    frame->user_param = fb->user_param;
    frame->chunk = 0;
    s->image_chunk.magic = 0;
    if (fb->chunk) {
        chunk_init(&s->image_chunk, dev, fb->frame_id, fb->timestamp);
        frame->chunk = (uint64_t)(uintptr_t)&s->image_chunk;
    }
    free_slot(s, slot);
    return GX_STATUS_SUCCESS;
}

GX_API int GXDQBuf(void *handle, GX_FRAME_BUFFER **buffer, uint32_t timeout)
{
    GX_LOCKED();
    gx_device *dev;
    gx_stream *s;
    gx_slot *slot;
    int st = stream_of(handle, &dev, &s);
    if (st)
        return st;
    if (!buffer)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "Frame buffer pointer is NULL");
    if ((st = wait_frame(dev, s, timeout, &slot)))
        return st;
    slot->state = SLOT_OUT;
    *buffer = &slot->fb;
    return GX_STATUS_SUCCESS;
}

GX_API int GXQBuf(void *handle, GX_FRAME_BUFFER *buffer)
{
    GX_LOCKED();
    gx_device *dev;
    gx_stream *s;
    int st = stream_of(handle, &dev, &s);
    if (st)
        return st;
    if (!dev->grabbing)
        return gx_fail(GX_STATUS_INVALID_CALL, "Device %s is not grabbing", dev->sn);
    for (int i = 0; i < s->nslots; i++) {
        if (&s->slots[i].fb == buffer && s->slots[i].state == SLOT_OUT) {
            free_slot(s, &s->slots[i]);
            return GX_STATUS_SUCCESS;
        }
    }
    return gx_fail(GX_STATUS_INVALID_PARAMETER, "The buffer is not one DQBuf handed out");
}

GX_API int GXRegisterBuffer(void *handle, void *buffer, uint32_t size, void *param)
{
    GX_LOCKED();
    gx_device *dev;
    gx_stream *s;
    int st = stream_of(handle, &dev, &s);
    if (st)
        return st;
    if (dev->grabbing)
        return gx_fail(GX_STATUS_INVALID_CALL, "Buffers cannot be registered while grabbing");
    if (!buffer || !size)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "Buffer is NULL or empty");
    for (int i = 0; i < s->nuser; i++)
        if (s->user[i].buf == buffer)
            return gx_fail(GX_STATUS_INVALID_PARAMETER, "Buffer is already registered");
    if (s->nuser == USER_BUFFERS_MAX)
        return gx_fail(GX_STATUS_OUT_OF_RANGE, "At most %d buffers can be registered", USER_BUFFERS_MAX);
    s->user[s->nuser].buf = buffer;
    s->user[s->nuser].size = size;
    s->user[s->nuser++].param = param;
    announce(dev);
    return GX_STATUS_SUCCESS;
}

GX_API int GXUnRegisterBuffer(void *handle, void *buffer)
{
    GX_LOCKED();
    gx_device *dev;
    gx_stream *s;
    int st = stream_of(handle, &dev, &s);
    if (st)
        return st;
    if (dev->grabbing)
        return gx_fail(GX_STATUS_INVALID_CALL, "Buffers cannot be unregistered while grabbing");
    for (int i = 0; i < s->nuser; i++) {
        if (s->user[i].buf == buffer) {
            memmove(&s->user[i], &s->user[i + 1], sizeof s->user[0] * (size_t)(--s->nuser - i));
            announce(dev);
            return GX_STATUS_SUCCESS;
        }
    }
    return gx_fail(GX_STATUS_INVALID_PARAMETER, "Buffer is not registered");
}

GX_API int GXRegisterCaptureCallback(void *handle, void *param, capture_fn fn)
{
    GX_LOCKED();
    gx_device *dev;
    gx_stream *s;
    int st = stream_of(handle, &dev, &s);
    if (st)
        return st;
    if (!fn)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "Capture callback is NULL");
    s->callback = fn;
    s->callback_param = param;
    return GX_STATUS_SUCCESS;
}

GX_API int GXUnregisterCaptureCallback(void *handle)
{
    GX_LOCKED();
    gx_device *dev;
    gx_stream *s;
    int st = stream_of(handle, &dev, &s);
    if (st)
        return st;
    if (!s->callback)
        return gx_fail(GX_STATUS_INVALID_CALL, "No capture callback is registered");
    s->callback = NULL;
    while (s->in_callback && !on_grab_thread)
        pthread_cond_wait(&cond, &gx_mutex);
    return GX_STATUS_SUCCESS;
}

/* The camera's last open closed: no grab, no callback, no user buffers. */
void gx_hook_device_closed(gx_device *dev)
{
    gx_stream *s = &streams[dev->index];
    stop_grab(dev);
    s->callback = NULL;
    s->nuser = 0;
    s->image_chunk.magic = 0;
    announce(dev);
    gx_event_device_closed(dev);
}

void gx_hook_library_reset(void)
{
    for (int i = 0; i < GX_DEVICE_COUNT; i++) {
        gx_stream *s = &streams[i];
        if (s->thread_live || s->run)
            stop_grab(&gx_devices[i]);
        for (int k = 0; k < DRIVER_BUFFERS_MAX; k++)
            free(s->driver_mem[k]);
        memset(s, 0, sizeof *s);
        s->next_id = 1;
        s->buffer_number = 5;
    }
    gx_event_library_reset();
}
