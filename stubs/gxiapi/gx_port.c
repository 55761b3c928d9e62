/*
 * Stand-in for the camera driver: port access, single and stacked.
 *
 * Each camera's remote device holds a register memory of GX_PORT_SIZE (4096) bytes at addresses
 * 0x10000..0x10FFF, all zero at power-up (so at every library start); it backs no feature. A
 * device handle or the remote device's node map reaches it; the other node maps (local device,
 * interface, data stream) have no port memory (NOT_IMPLEMENTED).
 *
 * GXReadPort/GXWritePort(port, address, buffer, &size): size in is the bytes wanted, out the bytes
 * done (all of them). A NULL buffer or size pointer, or a size of 0, is INVALID_PARAMETER; an
 * access that does not lie wholly inside the memory is OUT_OF_RANGE and does nothing.
 * GXReadPortStacked/GXWritePortStacked(port, entries, &count): count entries of { Address,
 * pBuffer, Size }, each checked as above before any is done (the text names the first bad entry,
 * from 0), then done in order; count out is the number done. A NULL array or count pointer, or a
 * count of 0, is INVALID_PARAMETER.
 */
#include <stdio.h>
#include <string.h>
#include "gx_stub.h"

#define PORT_BASE 0x10000u

typedef struct {
    uint64_t address;
    void *buffer;
    uint64_t size;
} GX_REGISTER_STACK_ENTRY;

static int port_memory(void *handle, uint8_t **mem)
{
    gx_nodemap *map;
    int st = gx_port_of(handle, &map);
    if (st)
        return st;
    if (map->kind != MAP_REMOTE)
        return gx_fail(GX_STATUS_NOT_IMPLEMENTED, "Only a camera's remote device has port memory");
    *mem = map->dev->port;
    return GX_STATUS_SUCCESS;
}

/* Checks one access; what names it in the text. */
static int check(const char *what, uint64_t address, const void *buffer, uint64_t size)
{
    if (!buffer || !size)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "%s: the buffer is NULL or the size is 0", what);
    uint64_t offset = address - PORT_BASE;
    if (address < PORT_BASE || offset > GX_PORT_SIZE || size > GX_PORT_SIZE - offset)
        return gx_fail(GX_STATUS_OUT_OF_RANGE, "%s: %llu bytes at 0x%llX do not lie within 0x%X..0x%X", what,
                       (unsigned long long)size, (unsigned long long)address, PORT_BASE, PORT_BASE + GX_PORT_SIZE - 1);
    return GX_STATUS_SUCCESS;
}

static void copy(uint8_t *mem, uint64_t address, void *buffer, uint64_t size, int write)
{
    if (write)
        memcpy(mem + (address - PORT_BASE), buffer, size);
    else
        memcpy(buffer, mem + (address - PORT_BASE), size);
}

static int single(void *handle, uint64_t address, void *buffer, uint64_t *size, int write)
{
    GX_LOCKED();
    uint8_t *mem = NULL;
    int st = port_memory(handle, &mem);
    if (st)
        return st;
    if (!size)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "Size pointer is NULL");
    st = check(write ? "Port write" : "Port read", address, buffer, *size);
    if (st)
        return st;
    copy(mem, address, buffer, *size, write);
    return GX_STATUS_SUCCESS;
}

static int stacked(void *handle, GX_REGISTER_STACK_ENTRY *entries, uint64_t *count, int write)
{
    GX_LOCKED();
    uint8_t *mem = NULL;
    int st = port_memory(handle, &mem);
    if (st)
        return st;
    if (!entries || !count || !*count)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "Entry array or count pointer is NULL, or the count is 0");
    for (uint64_t k = 0; k < *count; k++) {
        char what[48];
        snprintf(what, sizeof what, "Entry %llu", (unsigned long long)k);
        st = check(what, entries[k].address, entries[k].buffer, entries[k].size);
        if (st)
            return st;
    }
    for (uint64_t k = 0; k < *count; k++)
        copy(mem, entries[k].address, entries[k].buffer, entries[k].size, write);
    return GX_STATUS_SUCCESS;
}

GX_API int GXReadPort(void *handle, uint64_t address, void *buffer, uint64_t *size)
{
    return single(handle, address, buffer, size, 0);
}

GX_API int GXWritePort(void *handle, uint64_t address, void *buffer, uint64_t *size)
{
    return single(handle, address, buffer, size, 1);
}

GX_API int GXReadPortStacked(void *handle, GX_REGISTER_STACK_ENTRY *entries, uint64_t *count)
{
    return stacked(handle, entries, count, 0);
}

GX_API int GXWritePortStacked(void *handle, GX_REGISTER_STACK_ENTRY *entries, uint64_t *count)
{
    return stacked(handle, entries, count, 1);
}
