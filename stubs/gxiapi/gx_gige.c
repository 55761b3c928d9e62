/*
 * Stand-in for the camera driver: the GigE network calls (IP configuration, force IP, reset,
 * action commands). Nothing is ever sent: these calls act on the simulated cameras of gx_world.c.
 *
 * - A camera is named by its MAC address, AA-BB-CC-DD-EE-FF in any case; a MAC of no online
 *   GigE camera is NOT_FOUND_DEVICE, with the MAC in the text.
 * - Addresses are dotted IPv4 text inside 127.0.0.0/8; a subnet mask is contiguous with 8 to 30
 *   bits set, and a camera's address is neither the first nor the last of its subnet. Anything
 *   else, NULL included, is INVALID_PARAMETER.
 * - A camera keeps a persistent configuration (address, mask, gateway and user ID; from the
 *   factory those of gx_world.c) and a current address, which its local device's
 *   GevDeviceIPAddress, GevDeviceSubnetMask and GevDeviceGateway always show; enumeration and
 *   open by IP use the current address.
 * - GXGigEIpConfiguration, STATIC (1): the given address, mask and gateway become the persistent
 *   and the current ones. DEFAULT (2): the address arguments are ignored and the factory address
 *   becomes persistent and current again. In both modes a non-empty user ID becomes the
 *   persistent user ID and the current DeviceUserID (longer than DeviceUserID's maximum:
 *   OUT_OF_RANGE); a NULL or empty one leaves the user ID as it is.
 * - GXGigEForceIp changes only the current address.
 * - GXGigEResetDevice, RECONNECT (1): the link drops and comes back, and the camera takes its
 *   persistent address again; its features keep their values. RESET (2): the camera restarts in
 *   its power-up state: every feature at its starting value, DeviceUserID and the address from
 *   the persistent configuration.
 * - These three refuse an open camera with INVALID_CALL (its link must not change under an open
 *   handle); other modes are INVALID_PARAMETER.
 * - GXGigEIssueActionCommand: with a special (unicast) address the command goes to that address
 *   only, otherwise to the broadcast address; one of them must be given. An online GigE camera
 *   receives it when its current address equals the special address or, for a broadcast, when
 *   the broadcast address is its subnet's (current address | ~current mask). It answers when the
 *   device key equals its ActionDeviceKey, the group key its ActionGroupKey and the group mask
 *   shares a bit with its ActionGroupMask (all 0 at power-up, so it answers nothing then). An
 *   answer is the camera's current address as text and status 0, in the order of gx_world.c.
 *   *pNumResults goes in as the number of entries pResults holds (0 with pResults NULL asks for
 *   no answers; non-zero with pResults NULL is INVALID_PARAMETER) and comes back as the number
 *   of answers written, at most that many. Answers come at once; the timeout is never waited for.
 * - GXGigEIssueScheduledActionCommand behaves alike: the action time is taken as given, nothing
 *   waits for it, and the answers are those of the plain command (the simulated cameras have no
 *   action to carry out).
 */
#include <arpa/inet.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include "gx_stub.h"

enum { IP_CONFIGURE_STATIC = 1, IP_CONFIGURE_DEFAULT = 2 };
enum { RESET_DEVICE_RECONNECT = 1, RESET_DEVICE_RESET = 2 };

typedef struct {
    char address[16];
    int32_t status;
} GX_GIGE_ACTION_COMMAND_RESULT;

/* Parses a dotted address inside 127.0.0.0/8 (or, with mask set, a subnet mask). */
static int parse(const char *text, const char *what, int mask, uint32_t *value)
{
    struct in_addr a;
    if (!text || inet_pton(AF_INET, text, &a) != 1)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "%s '%s' is no IPv4 address", what, text ? text : "(null)");
    uint32_t v = ntohl(a.s_addr);
    uint32_t hosts = ~v;
    if (mask ? (hosts & (hosts + 1)) != 0 || v < 0xFF000000u || v > 0xFFFFFFFCu : (v >> 24) != 127)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, mask ? "%s '%s' is no mask of 8 to 30 bits"
                       : "%s '%s' lies outside 127.0.0.0/8", what, text);
    *value = v;
    return GX_STATUS_SUCCESS;
}

/* Reads address, mask and gateway for a camera. */
static int parse_config(const char *ip_text, const char *mask_text, const char *gateway_text,
                        uint32_t *ip, uint32_t *mask, uint32_t *gateway)
{
    int st;
    if ((st = parse(ip_text, "Address", 0, ip)) || (st = parse(mask_text, "Subnet mask", 1, mask))
        || (st = parse(gateway_text, "Gateway", 0, gateway)))
        return st;
    if ((*ip & ~*mask) == 0 || (*ip | *mask) == 0xFFFFFFFFu)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "Address '%s' is the first or last of its subnet", ip_text);
    return GX_STATUS_SUCCESS;
}

/* The online GigE camera of that MAC; with closed set, it must not be open. */
static int camera_of(const char *mac, int closed, gx_device **dev)
{
    char buf[32];
    for (int i = 0; mac && i < GX_DEVICE_COUNT; i++) {
        gx_device *d = &gx_devices[i];
        gx_mac_string(d->mac, buf, sizeof buf);
        if (d->dev_class != CLASS_GEV || d->offline || strcasecmp(buf, mac) != 0)
            continue;
        if (closed && (d->readonly_opens || d->control_open || d->exclusive_open))
            return gx_fail(GX_STATUS_INVALID_CALL, "Device %s is open; close it first", mac);
        *dev = d;
        return GX_STATUS_SUCCESS;
    }
    return gx_fail(GX_STATUS_NOT_FOUND_DEVICE, "No GigE device with MAC '%s'", mac ? mac : "(null)");
}

static void set_current_address(gx_device *dev, uint32_t ip, uint32_t mask, uint32_t gateway)
{
    gx_set_int(&dev->local, "GevDeviceIPAddress", ip);
    gx_set_int(&dev->local, "GevDeviceSubnetMask", mask);
    gx_set_int(&dev->local, "GevDeviceGateway", gateway);
}

GX_API int GXGigEIpConfiguration(const char *mac, int32_t mode, const char *ip_text, const char *mask_text,
                                 const char *gateway_text, const char *user)
{
    GX_LOCKED();
    GX_CHECK_INIT();
    gx_device *dev;
    int st = camera_of(mac, 1, &dev);
    if (st)
        return st;
    gx_feature *f = gx_find(&dev->remote, "DeviceUserID");
    if (user && (int64_t)strlen(user) > f->smax)
        return gx_fail(GX_STATUS_OUT_OF_RANGE, "User ID '%s' is longer than %lld characters", user, (long long)f->smax);
    uint32_t ip, mask, gateway;
    if (mode == IP_CONFIGURE_STATIC) {
        if ((st = parse_config(ip_text, mask_text, gateway_text, &ip, &mask, &gateway)))
            return st;
    } else if (mode == IP_CONFIGURE_DEFAULT) {
        char keep[GX_STRING_MAX];
        memcpy(keep, dev->user_id, sizeof keep);
        gx_device_factory_config(dev);
        memcpy(dev->user_id, keep, sizeof keep);
        ip = dev->ip, mask = dev->mask, gateway = dev->gateway;
    } else {
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "Unknown IP configuration mode %d", mode);
    }
    if (user && *user) {
        snprintf(dev->user_id, sizeof dev->user_id, "%s", user);
        snprintf(f->s, sizeof f->s, "%s", user);
    }
    dev->ip = ip, dev->mask = mask, dev->gateway = gateway;
    set_current_address(dev, ip, mask, gateway);
    return GX_STATUS_SUCCESS;
}

GX_API int GXGigEForceIp(const char *mac, const char *ip_text, const char *mask_text, const char *gateway_text)
{
    GX_LOCKED();
    GX_CHECK_INIT();
    gx_device *dev;
    uint32_t ip, mask, gateway;
    int st = camera_of(mac, 1, &dev);
    if (st || (st = parse_config(ip_text, mask_text, gateway_text, &ip, &mask, &gateway)))
        return st;
    set_current_address(dev, ip, mask, gateway);
    return GX_STATUS_SUCCESS;
}

GX_API int GXGigEResetDevice(const char *mac, int32_t mode)
{
    GX_LOCKED();
    GX_CHECK_INIT();
    gx_device *dev;
    int st = camera_of(mac, 1, &dev);
    if (st)
        return st;
    if (mode == RESET_DEVICE_RESET)
        gx_device_powerup(dev);
    else if (mode == RESET_DEVICE_RECONNECT)
        set_current_address(dev, dev->ip, dev->mask, dev->gateway);
    else
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "Unknown reset mode %d", mode);
    return GX_STATUS_SUCCESS;
}

static int action(uint32_t device_key, uint32_t group_key, uint32_t group_mask, const char *broadcast,
                  const char *special, uint32_t *num, GX_GIGE_ACTION_COMMAND_RESULT *results)
{
    GX_LOCKED();
    GX_CHECK_INIT();
    if (!num || (*num && !results))
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "Result list is NULL");
    int unicast = special && *special;
    uint32_t to;
    int st = parse(unicast ? special : broadcast, unicast ? "Special address" : "Broadcast address", 0, &to);
    if (st)
        return st;
    uint32_t n = 0;
    for (int i = 0; i < GX_DEVICE_COUNT && n < *num; i++) {
        gx_device *dev = &gx_devices[i];
        uint32_t ip = (uint32_t)gx_int(&dev->local, "GevDeviceIPAddress");
        uint32_t mask = (uint32_t)gx_int(&dev->local, "GevDeviceSubnetMask");
        if (dev->dev_class != CLASS_GEV || dev->offline || (unicast ? ip != to : (ip | ~mask) != to))
            continue;
        if (gx_int(&dev->remote, "ActionDeviceKey") != device_key || gx_int(&dev->remote, "ActionGroupKey") != group_key
            || !(gx_int(&dev->remote, "ActionGroupMask") & group_mask))
            continue;
        memset(&results[n], 0, sizeof results[n]);
        gx_ip_string(ip, results[n].address, sizeof results[n].address);
        results[n++].status = GX_STATUS_SUCCESS;
    }
    *num = n;
    return GX_STATUS_SUCCESS;
}

GX_API int GXGigEIssueActionCommand(uint32_t device_key, uint32_t group_key, uint32_t group_mask, const char *broadcast,
                                    const char *special, uint32_t timeout_ms, uint32_t *num, GX_GIGE_ACTION_COMMAND_RESULT *results)
{
    return action(device_key, group_key, group_mask, broadcast, special, num, results);
}

GX_API int GXGigEIssueScheduledActionCommand(uint32_t device_key, uint32_t group_key, uint32_t group_mask, uint64_t action_time_ns,
                                             const char *broadcast, const char *special, uint32_t timeout_ms, uint32_t *num,
                                             GX_GIGE_ACTION_COMMAND_RESULT *results)
{
    return action(device_key, group_key, group_mask, broadcast, special, num, results);
}
