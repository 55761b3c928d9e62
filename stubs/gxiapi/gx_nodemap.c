/*
 * Stand-in for the camera driver: node maps and the feature calls on them.
 *
 * Rules, in the order they are checked: an unknown name is not implemented (its access mode
 * reads NI); a call for another type is refused (ERROR_TYPE); a read needs RO or RW, a write WO
 * or RW (INVALID_ACCESS); Width, Height and PixelFormat are refused while the camera grabs
 * (INVALID_ACCESS); an integer out of [min, max] or off min + k*inc, a float out of range or,
 * where its increment is valid, off it, and a string longer than its maximum are OUT_OF_RANGE;
 * an unknown enumeration entry and a register write of another length are INVALID_PARAMETER.
 * A refused write leaves the value as it was. Each accepted write (a command too) tells
 * gx_hook_feature_changed; the feature callbacks that queues run once the call has let go of
 * gx_mutex, before it returns. A node map set up anew (power-up, library start) has none.
 *
 * Values as text (feature files): an integer in decimal, a float with 17 significant digits, an
 * enumeration by its entry's name, a boolean as 0 or 1, a string as it is, a register as two hex
 * digits per byte of its whole length. Text that does not read as the feature's type is
 * INVALID_PARAMETER; a command has no value (ERROR_TYPE); the rules above apply as to any write.
 */
#include <errno.h>
#include <math.h>
#include <stdlib.h>
#include <stdio.h>
#include <string.h>
#include "gx_stub.h"

typedef struct { uint64_t value; char symbolic[128]; int32_t reserved[4]; } GX_ENUM_VALUE_DES;
typedef struct { GX_ENUM_VALUE_DES cur; uint32_t supported; GX_ENUM_VALUE_DES entries[128]; int32_t reserved[16]; } GX_ENUM_VALUE;
typedef struct { int64_t cur, min, max, inc; int32_t reserved[16]; } GX_INT_VALUE;
typedef struct { double cur, min, max, inc; uint8_t inc_valid; char unit[8]; uint32_t reserved[16]; } GX_FLOAT_VALUE;
typedef struct { char cur[256]; int64_t max; } GX_STRING_VALUE;
typedef struct { char name[128]; } GX_FEATURE_NAME;

void gx_nodemap_init(gx_nodemap *map, int kind, gx_device *dev, const gx_feature *features, int count)
{
    memset(map, 0, sizeof *map);
    map->magic = GX_NODEMAP_MAGIC;
    map->kind = kind;
    map->dev = dev;
    map->count = count;
    memcpy(map->features, features, sizeof *features * count);
    gx_callbacks_forget(map);
}

gx_feature *gx_find(gx_nodemap *map, const char *name)
{
    for (int i = 0; name && i < map->count; i++)
        if (strcmp(map->features[i].name, name) == 0)
            return &map->features[i];
    return NULL;
}

int64_t gx_int(gx_nodemap *map, const char *name)
{
    gx_feature *f = gx_find(map, name);
    return f ? f->i : 0;
}

void gx_set_int(gx_nodemap *map, const char *name, int64_t value)
{
    gx_feature *f = gx_find(map, name);
    if (f)
        f->i = value;
}

void gx_set_string(gx_nodemap *map, const char *name, const char *value)
{
    gx_feature *f = gx_find(map, name);
    if (f)
        snprintf(f->s, sizeof f->s, "%s", value);
}

/* The rules for the feature of that name and type on map, checked for reading (write 0) or
 * writing (write 1); type 0 takes any type. */
static int check(gx_nodemap *map, const char *name, int type, int write, gx_feature **pf)
{
    gx_feature *f = gx_find(map, name);
    if (!f)
        return gx_fail(GX_STATUS_NOT_IMPLEMENTED, "Feature '%s' is not implemented", name ? name : "(null)");
    if (type && f->type != type)
        return gx_fail(GX_STATUS_ERROR_TYPE, "Feature '%s' is of another type", name);
    if (write && f->access != AM_WO && f->access != AM_RW)
        return gx_fail(GX_STATUS_INVALID_ACCESS, "Feature '%s' is not writable", name);
    if (!write && f->access != AM_RO && f->access != AM_RW)
        return gx_fail(GX_STATUS_INVALID_ACCESS, "Feature '%s' is not readable", name);
    if (write && f->locked_while_grabbing && map->dev && map->dev->grabbing)
        return gx_fail(GX_STATUS_INVALID_ACCESS, "Feature '%s' cannot change while grabbing", name);
    *pf = f;
    return GX_STATUS_SUCCESS;
}

/* The same on the handle's node map. */
static int lookup(void *handle, const char *name, int type, int write, gx_nodemap **pmap, gx_feature **pf)
{
    gx_nodemap *map;
    int st = gx_port_of(handle, &map);
    if (st)
        return st;
    if (pmap)
        *pmap = map;
    return check(map, name, type, write, pf);
}

/* A write on the handle's node map: looks the feature up, runs put (which sees map and f) under
 * gx_mutex, then the feature callbacks it queued without it. */
#define WRITE(type, put) \
    int st; \
    { \
        GX_LOCKED(); \
        gx_nodemap *map; \
        gx_feature *f; \
        st = lookup(handle, name, type, 1, &map, &f); \
        if (!st) \
            st = (put); \
    } \
    return gx_callbacks_run(st)

static int changed(gx_nodemap *map, gx_feature *f)
{
    gx_hook_feature_changed(map, f);
    return GX_STATUS_SUCCESS;
}

/* The value checks of each type; with write 1 an accepted value is stored and told. */
static int put_int(gx_nodemap *map, gx_feature *f, int64_t v, int write)
{
    if (v < f->imin || v > f->imax)
        return gx_fail(GX_STATUS_OUT_OF_RANGE, "%lld is out of the range %lld..%lld of '%s'",
                       (long long)v, (long long)f->imin, (long long)f->imax, f->name);
    if (f->iinc > 1 && (v - f->imin) % f->iinc != 0)
        return gx_fail(GX_STATUS_OUT_OF_RANGE, "%lld is not on the increment %lld of '%s'", (long long)v, (long long)f->iinc, f->name);
    if (!write)
        return GX_STATUS_SUCCESS;
    f->i = v;
    return changed(map, f);
}

static int put_float(gx_nodemap *map, gx_feature *f, double v, int write)
{
    if (!(v >= f->fmin && v <= f->fmax))
        return gx_fail(GX_STATUS_OUT_OF_RANGE, "%g is out of the range %g..%g of '%s'", v, f->fmin, f->fmax, f->name);
    if (f->finc_valid) {
        double steps = (v - f->fmin) / f->finc;
        if (fabs(steps - round(steps)) > 1e-9)
            return gx_fail(GX_STATUS_OUT_OF_RANGE, "%g is not on the increment %g of '%s'", v, f->finc, f->name);
    }
    if (!write)
        return GX_STATUS_SUCCESS;
    f->f = v;
    return changed(map, f);
}

/* An entry by its name (symbolic not NULL) or by its value. */
static int put_enum(gx_nodemap *map, gx_feature *f, const char *symbolic, int64_t v, int write)
{
    for (const gx_enum_entry *e = f->entries; e->name; e++) {
        if (symbolic ? strcmp(e->name, symbolic) == 0 : e->value == v) {
            if (!write)
                return GX_STATUS_SUCCESS;
            f->i = e->value;
            return changed(map, f);
        }
    }
    if (symbolic)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "'%s' is no entry of '%s'", symbolic, f->name);
    return gx_fail(GX_STATUS_INVALID_PARAMETER, "%lld is no entry of '%s'", (long long)v, f->name);
}

static int put_bool(gx_nodemap *map, gx_feature *f, int v, int write)
{
    if (!write)
        return GX_STATUS_SUCCESS;
    f->i = v != 0;
    return changed(map, f);
}

static int put_string(gx_nodemap *map, gx_feature *f, const char *s, int write)
{
    if (!s)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "Value of '%s' is NULL", f->name);
    if ((int64_t)strlen(s) > f->smax)
        return gx_fail(GX_STATUS_OUT_OF_RANGE, "'%s' is longer than the %lld characters of '%s'", s, (long long)f->smax, f->name);
    if (!write)
        return GX_STATUS_SUCCESS;
    snprintf(f->s, sizeof f->s, "%s", s);
    return changed(map, f);
}

static int put_register(gx_nodemap *map, gx_feature *f, const uint8_t *buffer, uint64_t size, int write)
{
    if (!buffer || size != f->reglen)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "'%s' takes exactly %llu bytes", f->name, (unsigned long long)f->reglen);
    if (!write)
        return GX_STATUS_SUCCESS;
    memcpy(f->reg, buffer, size);
    return changed(map, f);
}

static int hex_digit(char c)
{
    return c >= '0' && c <= '9' ? c - '0' : c >= 'a' && c <= 'f' ? c - 'a' + 10 : c >= 'A' && c <= 'F' ? c - 'A' + 10 : -1;
}

int gx_value_text(const gx_feature *f, char *buf, size_t size)
{
    switch (f->type) {
    case FT_INT:
    case FT_BOOL:
        snprintf(buf, size, "%lld", (long long)f->i);
        return GX_STATUS_SUCCESS;
    case FT_FLOAT:
        snprintf(buf, size, "%.17g", f->f);
        return GX_STATUS_SUCCESS;
    case FT_ENUM:
        for (const gx_enum_entry *e = f->entries; e->name; e++)
            if (e->value == f->i) {
                snprintf(buf, size, "%s", e->name);
                return GX_STATUS_SUCCESS;
            }
        break;
    case FT_STRING:
        snprintf(buf, size, "%s", f->s);
        return GX_STATUS_SUCCESS;
    case FT_BUFFER:
        for (uint64_t k = 0; k < f->reglen && 2 * k + 2 < size; k++)
            snprintf(buf + 2 * k, 3, "%02X", f->reg[k]);
        return GX_STATUS_SUCCESS;
    }
    return gx_fail(GX_STATUS_ERROR_TYPE, "Feature '%s' has no value as text", f->name);
}

int gx_set_text(gx_nodemap *map, const char *name, const char *text, int write)
{
    gx_feature *f;
    int st = check(map, name, 0, 1, &f);
    if (st)
        return st;
    char *end;
    errno = 0;
    switch (f->type) {
    case FT_INT: {
        long long v = strtoll(text, &end, 10);
        if (*text && !*end && !errno)
            return put_int(map, f, v, write);
        break;
    }
    case FT_FLOAT: {
        double v = strtod(text, &end);
        if (*text && !*end)
            return put_float(map, f, v, write);
        break;
    }
    case FT_ENUM:
        return put_enum(map, f, text, 0, write);
    case FT_BOOL:
        if (strcmp(text, "0") == 0 || strcmp(text, "1") == 0)
            return put_bool(map, f, text[0] == '1', write);
        break;
    case FT_STRING:
        return put_string(map, f, text, write);
    case FT_BUFFER: {
        uint8_t bytes[GX_REGISTER_MAX];
        size_t n = strlen(text) / 2;
        int ok = strlen(text) % 2 == 0 && n <= sizeof bytes;
        for (size_t k = 0; ok && k < n; k++) {
            int hi = hex_digit(text[2 * k]), lo = hex_digit(text[2 * k + 1]);
            ok = hi >= 0 && lo >= 0;
            bytes[k] = (uint8_t)(hi << 4 | lo);
        }
        if (ok)
            return put_register(map, f, bytes, n, write);
        break;
    }
    default:
        return gx_fail(GX_STATUS_ERROR_TYPE, "Feature '%s' has no value to write", name);
    }
    return gx_fail(GX_STATUS_INVALID_PARAMETER, "'%s' is no value of '%s'", text, name);
}

GX_API int GXGetFeatureNameList(void *handle, GX_FEATURE_NAME *names, uint32_t *count)
{
    GX_LOCKED();
    gx_nodemap *map;
    int st = gx_port_of(handle, &map);
    if (st)
        return st;
    if (!count)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "Count pointer is NULL");
    if (names) {
        uint32_t n = *count < (uint32_t)map->count ? *count : (uint32_t)map->count;
        for (uint32_t i = 0; i < n; i++)
            snprintf(names[i].name, sizeof names[i].name, "%s", map->features[i].name);
    }
    *count = (uint32_t)map->count;
    return GX_STATUS_SUCCESS;
}

GX_API int GXGetFeatureType(void *handle, const char *name, int32_t *type)
{
    GX_LOCKED();
    gx_nodemap *map;
    int st = gx_port_of(handle, &map);
    if (st)
        return st;
    gx_feature *f = gx_find(map, name);
    if (!f)
        return gx_fail(GX_STATUS_NOT_IMPLEMENTED, "Feature '%s' is not implemented", name ? name : "(null)");
    *type = f->type;
    return GX_STATUS_SUCCESS;
}

GX_API int GXGetNodeAccessMode(void *handle, const char *name, int32_t *mode)
{
    GX_LOCKED();
    gx_nodemap *map;
    int st = gx_port_of(handle, &map);
    if (st)
        return st;
    gx_feature *f = gx_find(map, name);
    *mode = f ? f->access : AM_NI;
    return GX_STATUS_SUCCESS;
}

GX_API int GXGetIntValue(void *handle, const char *name, GX_INT_VALUE *value)
{
    GX_LOCKED();
    gx_feature *f;
    int st = lookup(handle, name, FT_INT, 0, NULL, &f);
    if (st)
        return st;
    value->cur = f->i;
    value->min = f->imin;
    value->max = f->imax;
    value->inc = f->iinc;
    return GX_STATUS_SUCCESS;
}

GX_API int GXSetIntValue(void *handle, const char *name, int64_t v)
{
    WRITE(FT_INT, put_int(map, f, v, 1));
}

GX_API int GXGetFloatValue(void *handle, const char *name, GX_FLOAT_VALUE *value)
{
    GX_LOCKED();
    gx_feature *f;
    int st = lookup(handle, name, FT_FLOAT, 0, NULL, &f);
    if (st)
        return st;
    value->cur = f->f;
    value->min = f->fmin;
    value->max = f->fmax;
    value->inc = f->finc;
    value->inc_valid = (uint8_t)f->finc_valid;
    snprintf(value->unit, sizeof value->unit, "%s", f->unit ? f->unit : "");
    return GX_STATUS_SUCCESS;
}

GX_API int GXSetFloatValue(void *handle, const char *name, double v)
{
    WRITE(FT_FLOAT, put_float(map, f, v, 1));
}

GX_API int GXGetEnumValue(void *handle, const char *name, GX_ENUM_VALUE *value)
{
    GX_LOCKED();
    gx_feature *f;
    int st = lookup(handle, name, FT_ENUM, 0, NULL, &f);
    if (st)
        return st;
    memset(value, 0, sizeof *value);
    for (const gx_enum_entry *e = f->entries; e->name; e++) {
        GX_ENUM_VALUE_DES *d = &value->entries[value->supported++];
        d->value = (uint64_t)e->value;
        snprintf(d->symbolic, sizeof d->symbolic, "%s", e->name);
        if (e->value == f->i)
            value->cur = *d;
    }
    return GX_STATUS_SUCCESS;
}

GX_API int GXSetEnumValue(void *handle, const char *name, int64_t v)
{
    WRITE(FT_ENUM, put_enum(map, f, NULL, v, 1));
}

GX_API int GXSetEnumValueByString(void *handle, const char *name, const char *symbolic)
{
    if (!symbolic)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "Entry name is NULL");
    WRITE(FT_ENUM, put_enum(map, f, symbolic, 0, 1));
}

GX_API int GXGetBoolValue(void *handle, const char *name, int32_t *value)
{
    GX_LOCKED();
    gx_feature *f;
    int st = lookup(handle, name, FT_BOOL, 0, NULL, &f);
    if (st)
        return st;
    *value = f->i != 0;
    return GX_STATUS_SUCCESS;
}

GX_API int GXSetBoolValue(void *handle, const char *name, int32_t value)
{
    WRITE(FT_BOOL, put_bool(map, f, value, 1));
}

GX_API int GXGetStringValue(void *handle, const char *name, GX_STRING_VALUE *value)
{
    GX_LOCKED();
    gx_feature *f;
    int st = lookup(handle, name, FT_STRING, 0, NULL, &f);
    if (st)
        return st;
    snprintf(value->cur, sizeof value->cur, "%s", f->s);
    value->max = f->smax;
    return GX_STATUS_SUCCESS;
}

GX_API int GXSetStringValue(void *handle, const char *name, const char *s)
{
    WRITE(FT_STRING, put_string(map, f, s, 1));
}

/* Runs the command, then tells its change. */
static int execute(gx_nodemap *map, gx_feature *f)
{
    if (f->execute)
        f->execute(map);
    return changed(map, f);
}

GX_API int GXSetCommandValueEx(void *handle, const char *name)
{
    WRITE(FT_COMMAND, execute(map, f));
}

GX_API int GXGetRegisterLength(void *handle, const char *name, uint64_t *size)
{
    GX_LOCKED();
    gx_nodemap *map;
    int st = gx_port_of(handle, &map);
    if (st)
        return st;
    gx_feature *f = gx_find(map, name);
    if (!f)
        return gx_fail(GX_STATUS_NOT_IMPLEMENTED, "Feature '%s' is not implemented", name ? name : "(null)");
    if (f->type != FT_BUFFER)
        return gx_fail(GX_STATUS_ERROR_TYPE, "Feature '%s' is of another type", name);
    *size = f->reglen;
    return GX_STATUS_SUCCESS;
}

/* Fills the register's length of bytes; a smaller buffer is refused. */
GX_API int GXGetRegisterValue(void *handle, const char *name, uint8_t *buffer, uint64_t *size)
{
    GX_LOCKED();
    gx_feature *f;
    int st = lookup(handle, name, FT_BUFFER, 0, NULL, &f);
    if (st)
        return st;
    if (!buffer || *size < f->reglen)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "'%s' needs a buffer of %llu bytes", name, (unsigned long long)f->reglen);
    memcpy(buffer, f->reg, f->reglen);
    *size = f->reglen;
    return GX_STATUS_SUCCESS;
}

GX_API int GXSetRegisterValue(void *handle, const char *name, const uint8_t *buffer, uint64_t size)
{
    WRITE(FT_BUFFER, put_register(map, f, buffer, size, 1));
}
