/*
 * Stand-in for the camera driver: the fixed, simulated device set and its node maps.
 *
 *   interface 1: GigE, "GEV-IF0", 127.0.0.1 / 255.255.255.0, gateway 127.0.0.254,
 *                MAC 00-AB-12-34-00-00
 *     camera "SG0001": GigE colour camera SIM-GC64C, user ID "GigE-Color",
 *                127.0.0.10 / 255.255.255.0, gateway 127.0.0.254, MAC 00-AB-12-34-00-01,
 *                PixelFormat BayerRG8 (also BayerRG12, RGB8, BGR8)
 *   interface 2: USB3, "U3V-IF0"
 *     camera "SU0001":  USB3 mono camera SIM-UM64M, user ID "USB3-Mono",
 *                PixelFormat Mono8 (also Mono12, Mono12Packed)
 *
 * Both cameras power up with Width 64 (8..640, step 4), Height 48 (2..480, step 2),
 * ExposureTime 10000 us and Gain 0 dB. ColorCorrectionParam (colour camera only) packs a 3x3
 * matrix, row by row, as nine 7-bit two's-complement entries in units of 1/32 (entry k in bits
 * 7k..7k+6): here 40/32 on the diagonal and -4/32 elsewhere, so grey stays grey.
 * The addresses and user IDs above are the factory configuration; GXGigEIpConfiguration changes
 * the GigE camera's (gx_gige.c). Every address lies in 127.0.0.0/8; nothing is ever sent.
 */
#include <stdio.h>
#include <string.h>
#include <time.h>
#include "gx_stub.h"

#define IP(a, b, c, d) (((uint32_t)(a) << 24) | ((uint32_t)(b) << 16) | ((uint32_t)(c) << 8) | (uint32_t)(d))

#define STR(n, acc, v, max) { .name = n, .type = FT_STRING, .access = acc, .s = v, .smax = max }
#define INT(n, acc, v, lo, hi, inc) { .name = n, .type = FT_INT, .access = acc, .i = v, .imin = lo, .imax = hi, .iinc = inc }
#define FLOAT(n, acc, v, lo, hi, inc, incvalid, u) \
    { .name = n, .type = FT_FLOAT, .access = acc, .f = v, .fmin = lo, .fmax = hi, .finc = inc, .finc_valid = incvalid, .unit = u }
#define ENUM(n, acc, v, list) { .name = n, .type = FT_ENUM, .access = acc, .i = v, .entries = list }
#define BOOL(n, acc, v) { .name = n, .type = FT_BOOL, .access = acc, .i = v }
#define REG(n, acc, len) { .name = n, .type = FT_BUFFER, .access = acc, .reglen = len }
#define CMD(n, fn) { .name = n, .type = FT_COMMAND, .access = AM_WO, .execute = fn }

gx_device gx_devices[GX_DEVICE_COUNT];
gx_interface gx_interfaces[GX_INTERFACE_COUNT];
gx_session gx_sessions[GX_SESSION_COUNT];

static const gx_enum_entry color_formats[] = {
    { "BayerRG8", PF_BAYER_RG8 }, { "BayerRG12", PF_BAYER_RG12 },
    { "RGB8", PF_RGB8 }, { "BGR8", PF_BGR8 }, { NULL, 0 },
};
static const gx_enum_entry mono_formats[] = {
    { "Mono8", PF_MONO8 }, { "Mono12", PF_MONO12 }, { "Mono12Packed", PF_MONO12_PACKED }, { NULL, 0 },
};

/* TimestampLatch copies the camera clock (ns) into TimestampLatchValue. */
static void latch_timestamp(gx_nodemap *map)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    gx_set_int(map, "TimestampLatchValue", (int64_t)ts.tv_sec * 1000000000 + ts.tv_nsec);
}

#define CAMERA_FEATURES(vendor, model, sn, user, formats, format) \
    STR("DeviceVendorName", AM_RO, vendor, 63), \
    STR("DeviceModelName", AM_RO, model, 63), \
    STR("DeviceSerialNumber", AM_RO, sn, 63), \
    STR("DeviceUserID", AM_RW, user, 16), \
    INT("WidthMax", AM_RO, 640, 640, 640, 1), \
    INT("HeightMax", AM_RO, 480, 480, 480, 1), \
    { .name = "Width", .type = FT_INT, .access = AM_RW, .i = 64, .imin = 8, .imax = 640, .iinc = 4, .locked_while_grabbing = 1 }, \
    { .name = "Height", .type = FT_INT, .access = AM_RW, .i = 48, .imin = 2, .imax = 480, .iinc = 2, .locked_while_grabbing = 1 }, \
    { .name = "PixelFormat", .type = FT_ENUM, .access = AM_RW, .i = format, .entries = formats, .locked_while_grabbing = 1 }, \
    FLOAT("ExposureTime", AM_RW, 10000, 20, 1000000, 0, 0, "us"), \
    FLOAT("Gain", AM_RW, 0, 0, 24, 0.5, 1, "dB"), \
    BOOL("ChunkModeActive", AM_RW, 0), \
    CMD("TimestampLatch", latch_timestamp), \
    INT("TimestampLatchValue", AM_RO, 0, 0, INT64_MAX, 1), \
    REG("UserData", AM_RW, 16)

static const gx_feature color_remote[] = {
    CAMERA_FEATURES("Stand-in Imaging", "SIM-GC64C", "SG0001", "GigE-Color", color_formats, PF_BAYER_RG8),
    INT("ColorCorrectionParam", AM_RO, 0x28f9f3e28f9f3e28, INT64_MIN, INT64_MAX, 1),
    INT("ActionDeviceKey", AM_WO, 0, 0, 0xFFFFFFFF, 1),
    INT("ActionGroupKey", AM_RW, 0, 0, 0xFFFFFFFF, 1),
    INT("ActionGroupMask", AM_RW, 0, 0, 0xFFFFFFFF, 1),
    INT("GevSCPSPacketSize", AM_RW, 1500, 576, 9000, 4),
};
static const gx_feature mono_remote[] = {
    CAMERA_FEATURES("Stand-in Imaging", "SIM-UM64M", "SU0001", "USB3-Mono", mono_formats, PF_MONO8),
};

#define LOCAL_FEATURES(vendor, model, sn, display) \
    STR("DeviceVendorName", AM_RO, vendor, 63), \
    STR("DeviceModelName", AM_RO, model, 63), \
    STR("DeviceSerialNumber", AM_RO, sn, 63), \
    STR("DeviceDisplayName", AM_RO, display, 127), \
    STR("DeviceID", AM_RO, sn, 63), \
    INT("DeviceLinkHeartbeatTimeout", AM_RW, 1000, 100, 60000, 1)

static const gx_feature color_local[] = {
    LOCAL_FEATURES("Stand-in Imaging", "SIM-GC64C", "SG0001", "SIM-GC64C(SG0001)"),
    INT("GevDeviceMACAddress", AM_RO, 0x00AB12340001, 0, 0xFFFFFFFFFFFF, 1),
    INT("GevDeviceIPAddress", AM_RO, IP(127, 0, 0, 10), 0, 0xFFFFFFFF, 1),
    INT("GevDeviceSubnetMask", AM_RO, IP(255, 255, 255, 0), 0, 0xFFFFFFFF, 1),
    INT("GevDeviceGateway", AM_RO, IP(127, 0, 0, 254), 0, 0xFFFFFFFF, 1),
};
static const gx_feature mono_local[] = {
    LOCAL_FEATURES("Stand-in Imaging", "SIM-UM64M", "SU0001", "SIM-UM64M(SU0001)"),
};

static const gx_feature stream_features[] = {
    INT("StreamAnnouncedBufferCount", AM_RO, 5, 1, 64, 1),
};

static const gx_feature gev_interface_features[] = {
    STR("InterfaceID", AM_RO, "GEV-IF0", 63),
    INT("GevInterfaceSubnetIPAddress", AM_RO, IP(127, 0, 0, 1), 0, 0xFFFFFFFF, 1),
    INT("GevInterfaceSubnetMask", AM_RO, IP(255, 255, 255, 0), 0, 0xFFFFFFFF, 1),
    INT("DeviceUpdateTimeout", AM_RW, 1000, 100, 10000, 1),
};
static const gx_feature u3v_interface_features[] = {
    STR("InterfaceID", AM_RO, "U3V-IF0", 63),
    INT("DeviceUpdateTimeout", AM_RW, 1000, 100, 10000, 1),
};

#define COUNT(a) ((int)(sizeof(a) / sizeof((a)[0])))

static void init_camera_maps(gx_device *dev, gx_nodemap *remote, gx_nodemap *local)
{
    if (dev->index == 0) {
        gx_nodemap_init(remote, MAP_REMOTE, dev, color_remote, COUNT(color_remote));
        gx_nodemap_init(local, MAP_LOCAL, dev, color_local, COUNT(color_local));
    } else {
        gx_nodemap_init(remote, MAP_REMOTE, dev, mono_remote, COUNT(mono_remote));
        gx_nodemap_init(local, MAP_LOCAL, dev, mono_local, COUNT(mono_local));
    }
}

/* The camera's persistent configuration as it leaves the factory: the address and user ID of
 * the tables above. */
void gx_device_factory_config(gx_device *dev)
{
    static gx_nodemap remote, local;    /* scratch, under gx_mutex */
    init_camera_maps(dev, &remote, &local);
    dev->ip = (uint32_t)gx_int(&local, "GevDeviceIPAddress");
    dev->mask = (uint32_t)gx_int(&local, "GevDeviceSubnetMask");
    dev->gateway = (uint32_t)gx_int(&local, "GevDeviceGateway");
    snprintf(dev->user_id, sizeof dev->user_id, "%s", gx_find(&remote, "DeviceUserID")->s);
}

/* The camera's features at their starting values, its address and DeviceUserID those of its
 * persistent configuration (gx_gige.c), not grabbing. */
void gx_device_powerup(gx_device *dev)
{
    init_camera_maps(dev, &dev->remote, &dev->local);
    gx_set_string(&dev->remote, "DeviceUserID", dev->user_id);
    gx_set_int(&dev->local, "GevDeviceIPAddress", dev->ip);
    gx_set_int(&dev->local, "GevDeviceSubnetMask", dev->mask);
    gx_set_int(&dev->local, "GevDeviceGateway", dev->gateway);
    gx_nodemap_init(&dev->stream, MAP_STREAM, dev, stream_features, COUNT(stream_features));
    memset(dev->port, 0, sizeof dev->port);
    dev->grabbing = 0;
}

void gx_world_reset(void)
{
    static const gx_interface ifaces[GX_INTERFACE_COUNT] = {
        { TL_GEV, "Stand-in GigE NIC", "GEV-IF0", "Stand-in GigE interface", "IF-GEV-0",
          "Stand-in GigE network interface", IP(127, 0, 0, 1), IP(255, 255, 255, 0), IP(127, 0, 0, 254), 0x00AB12340000 },
        { TL_U3V, "Stand-in USB3 host", "U3V-IF0", "Stand-in USB3 interface", "IF-U3V-0",
          "Stand-in USB3 host controller", 0, 0, 0, 0 },
    };
    for (int i = 0; i < GX_INTERFACE_COUNT; i++) {
        gx_interfaces[i] = ifaces[i];
        if (i == 0)
            gx_nodemap_init(&gx_interfaces[i].map, MAP_INTERFACE, NULL, gev_interface_features, COUNT(gev_interface_features));
        else
            gx_nodemap_init(&gx_interfaces[i].map, MAP_INTERFACE, NULL, u3v_interface_features, COUNT(u3v_interface_features));
    }
    static const gx_device devs[GX_DEVICE_COUNT] = {
        { 0, CLASS_GEV, NULL, "Stand-in Imaging", "SIM-GC64C", "SG0001", "SIM-GC64C(SG0001)", "SG0001",
          "Stand-in Imaging GigE colour camera", "1.0.0", 0x00AB12340001 },
        { 1, CLASS_U3V, NULL, "Stand-in Imaging", "SIM-UM64M", "SU0001", "SIM-UM64M(SU0001)", "SU0001",
          "Stand-in Imaging USB3 mono camera", "1.0.0", 0 },
    };
    for (int i = 0; i < GX_DEVICE_COUNT; i++) {
        gx_devices[i] = devs[i];
        gx_devices[i].iface = &gx_interfaces[i];
        gx_device_factory_config(&gx_devices[i]);
        gx_device_powerup(&gx_devices[i]);
    }
    memset(gx_sessions, 0, sizeof gx_sessions);
}

void gx_ip_string(uint32_t ip, char *buf, size_t size)
{
    snprintf(buf, size, "%u.%u.%u.%u", ip >> 24, (ip >> 16) & 0xFF, (ip >> 8) & 0xFF, ip & 0xFF);
}

void gx_mac_string(uint64_t mac, char *buf, size_t size)
{
    snprintf(buf, size, "%02X-%02X-%02X-%02X-%02X-%02X", (unsigned)(mac >> 40) & 0xFF, (unsigned)(mac >> 32) & 0xFF,
             (unsigned)(mac >> 24) & 0xFF, (unsigned)(mac >> 16) & 0xFF, (unsigned)(mac >> 8) & 0xFF, (unsigned)mac & 0xFF);
}
