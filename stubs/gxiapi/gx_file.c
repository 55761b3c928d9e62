/*
 * Stand-in for the camera driver: feature files (save and load a node map; export and import a
 * camera's configuration).
 *
 * A feature file is plain UTF-8 text, lines ending in \n (a \r before it is dropped):
 *
 *     GX-FEATURES 1
 *     [RemoteDevice]
 *     DeviceUserID=GigE-Color
 *     Width=64
 *
 * The first line is exactly "GX-FEATURES 1". A section line names a node map: RemoteDevice,
 * LocalDevice, Interface, DataStream or ChunkData; each following "Name=Value" line (up to the
 * next section) holds a value of that node map in the text form of gx_nodemap.c, with \ written
 * \\, a line feed \n and a carriage return \r. Empty lines are skipped.
 *
 * GXFeatureSave(port, path) writes one section, the port's node map, with every readable and
 * writable (RW) feature in the node map's order; GXExportConfigFile(device, path) writes the
 * camera's RemoteDevice, LocalDevice and DataStream sections alike. The W forms take the path as
 * UTF-16 and use its UTF-8 form.
 *
 * GXFeatureLoad(port, path, verify) and GXImportConfigFile(device, path, verify) read such a file
 * back. Every line is checked first and nothing is written unless all pass: a file that cannot be
 * read is ERROR; a missing or wrong first line, a line that is neither a section nor Name=Value,
 * a value before any section, a bad escape, a line over 1023 bytes, a file over 1 MiB, or a
 * section that names no node map of that call (load: the port's own; import: the camera's three)
 * is INVALID_PARAMETER; a value the node map refuses is refused with the node map's status and
 * text. Then the values are written in file order (each write tells its feature callbacks, which
 * run before the call returns). The verify flag changes nothing: every value is stored exactly.
 * A NULL or empty path is INVALID_PARAMETER; a file that cannot be written is ERROR.
 */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "gx_stub.h"

#define HEADER "GX-FEATURES 1"
#define LINE_MAX_BYTES 1024
#define FILE_MAX_BYTES (1 << 20)
#define PATH_BYTES 4096

static const char *section_name(int kind)
{
    static const char *names[] = { NULL, "RemoteDevice", "LocalDevice", "Interface", "DataStream", "ChunkData" };
    return kind >= MAP_REMOTE && kind <= MAP_CHUNK ? names[kind] : "?";
}

static int bad_path(const char *path)
{
    if (!path || !*path)
        return gx_fail(GX_STATUS_INVALID_PARAMETER, "File path is NULL or empty");
    return GX_STATUS_SUCCESS;
}

static int save(const char *path, gx_nodemap **maps, int n)
{
    int st = bad_path(path);
    if (st)
        return st;
    FILE *fp = fopen(path, "w");
    if (!fp)
        return gx_fail(GX_STATUS_ERROR, "Cannot write '%s': %s", path, strerror(errno));
    fprintf(fp, "%s\n", HEADER);
    for (int m = 0; m < n; m++) {
        fprintf(fp, "[%s]\n", section_name(maps[m]->kind));
        for (int i = 0; i < maps[m]->count; i++) {
            gx_feature *f = &maps[m]->features[i];
            char text[2 * GX_STRING_MAX + 8];
            if (f->access != AM_RW || gx_value_text(f, text, sizeof text))
                continue;
            fprintf(fp, "%s=", f->name);
            for (const char *c = text; *c; c++) {
                if (*c == '\\' || *c == '\n' || *c == '\r')
                    fputc('\\', fp);
                fputc(*c == '\n' ? 'n' : *c == '\r' ? 'r' : *c, fp);
            }
            fputc('\n', fp);
        }
    }
    int failed = ferror(fp);
    if (fclose(fp) || failed)
        return gx_fail(GX_STATUS_ERROR, "Cannot write '%s': %s", path, strerror(errno));
    return GX_STATUS_SUCCESS;
}

/* Goes through the lines of text, checking each value (write 0) or writing it (write 1). */
static int apply(const char *path, const char *text, gx_nodemap **maps, int n, int write)
{
    gx_nodemap *map = NULL;
    int lineno = 2;
    const char *p = strchr(text, '\n');
    for (p = p ? p + 1 : text + strlen(text); *p; lineno++) {
        const char *eol = strchr(p, '\n');
        size_t len = eol ? (size_t)(eol - p) : strlen(p);
        char line[LINE_MAX_BYTES];
        if (len >= sizeof line)
            return gx_fail(GX_STATUS_INVALID_PARAMETER, "'%s' line %d is too long", path, lineno);
        memcpy(line, p, len);
        line[len] = '\0';
        p += len + (eol != NULL);
        if (len && line[len - 1] == '\r')
            line[--len] = '\0';
        if (!len)
            continue;
        if (line[0] == '[' && line[len - 1] == ']') {
            line[len - 1] = '\0';
            map = NULL;
            for (int m = 0; m < n && !map; m++)
                if (strcmp(line + 1, section_name(maps[m]->kind)) == 0)
                    map = maps[m];
            if (!map)
                return gx_fail(GX_STATUS_INVALID_PARAMETER, "'%s' line %d: section [%s] names no node map of this call",
                               path, lineno, line + 1);
            continue;
        }
        char *eq = strchr(line, '=');
        if (!map || !eq || eq == line)
            return gx_fail(GX_STATUS_INVALID_PARAMETER, "'%s' line %d is no Name=Value line of a section", path, lineno);
        *eq = '\0';
        char *out = eq + 1;
        for (const char *c = eq + 1; *c; c++) {
            if (*c != '\\') {
                *out++ = *c;
                continue;
            }
            c++;
            if (*c != '\\' && *c != 'n' && *c != 'r')
                return gx_fail(GX_STATUS_INVALID_PARAMETER, "'%s' line %d has a bad escape", path, lineno);
            *out++ = *c == 'n' ? '\n' : *c == 'r' ? '\r' : '\\';
        }
        *out = '\0';
        int st = gx_set_text(map, line, eq + 1, write);
        if (st)
            return st;
    }
    return GX_STATUS_SUCCESS;
}

static int load(const char *path, gx_nodemap **maps, int n)
{
    int st = bad_path(path);
    if (st)
        return st;
    FILE *fp = fopen(path, "rb");
    if (!fp)
        return gx_fail(GX_STATUS_ERROR, "Cannot read '%s': %s", path, strerror(errno));
    char *text = malloc(FILE_MAX_BYTES + 1);
    size_t len = text ? fread(text, 1, FILE_MAX_BYTES + 1, fp) : 0;
    int failed = ferror(fp) || !text;
    fclose(fp);
    if (failed)
        st = gx_fail(GX_STATUS_ERROR, "Cannot read '%s'", path);
    else if (len > FILE_MAX_BYTES || memchr(text, '\0', len))
        st = gx_fail(GX_STATUS_INVALID_PARAMETER, "'%s' is no feature file (too long, or not text)", path);
    else {
        text[len] = '\0';
        size_t head = strcspn(text, "\r\n");
        if (head != strlen(HEADER) || strncmp(text, HEADER, head) != 0)
            st = gx_fail(GX_STATUS_INVALID_PARAMETER, "'%s' does not start with the line \"%s\"", path, HEADER);
        else if (!(st = apply(path, text, maps, n, 0)))
            st = apply(path, text, maps, n, 1);
    }
    free(text);
    return st;
}

/* The three node maps of the camera of a device handle. */
static int camera_maps(void *device, gx_nodemap **maps)
{
    gx_session *s;
    int st = gx_session_of(device, &s);
    if (st)
        return st;
    maps[0] = &s->dev->remote;
    maps[1] = &s->dev->local;
    maps[2] = &s->dev->stream;
    return GX_STATUS_SUCCESS;
}

/* Runs save (load 0) or load (load 1) on the node maps found, then the callbacks of the writes. */
static int run(void *handle, const char *path, int camera, int is_load)
{
    int st;
    {
        GX_LOCKED();
        gx_nodemap *maps[3];
        int n = camera ? 3 : 1;
        st = camera ? camera_maps(handle, maps) : gx_port_of(handle, &maps[0]);
        if (!st)
            st = is_load ? load(path, maps, n) : save(path, maps, n);
    }
    return gx_callbacks_run(st);
}

/* The UTF-8 form of a UTF-16 path; an unpaired surrogate or a path too long is refused. */
static int utf8_path(const uint16_t *w, char *out, size_t size)
{
    size_t n = 0;
    for (; w && *w; w++) {
        uint32_t c = *w;
        if (c >= 0xDC00 && c < 0xE000)
            return gx_fail(GX_STATUS_INVALID_PARAMETER, "File path has an unpaired surrogate");
        if (c >= 0xD800 && c < 0xDC00) {
            if (w[1] < 0xDC00 || w[1] >= 0xE000)
                return gx_fail(GX_STATUS_INVALID_PARAMETER, "File path has an unpaired surrogate");
            c = 0x10000 + ((c - 0xD800) << 10) + (*++w - 0xDC00);
        }
        if (n + 5 > size)
            return gx_fail(GX_STATUS_INVALID_PARAMETER, "File path is too long");
        if (c < 0x80)
            out[n++] = (char)c;
        else if (c < 0x800) {
            out[n++] = (char)(0xC0 | c >> 6);
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            out[n++] = (char)(0xE0 | c >> 12);
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[n++] = (char)(0xF0 | c >> 18);
            out[n++] = (char)(0x80 | ((c >> 12) & 0x3F));
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[n] = '\0';
    return GX_STATUS_SUCCESS;
}

static int run_w(void *handle, const uint16_t *wpath, int camera, int is_load)
{
    char path[PATH_BYTES];
    int st = utf8_path(wpath, path, sizeof path);
    return st ? st : run(handle, path, camera, is_load);
}

GX_API int GXFeatureSave(void *port, const char *path)
{
    return run(port, path, 0, 0);
}

GX_API int GXFeatureLoad(void *port, const char *path, int32_t verify)
{
    return run(port, path, 0, 1);
}

GX_API int GXFeatureSaveW(void *port, const uint16_t *path)
{
    return run_w(port, path, 0, 0);
}

GX_API int GXFeatureLoadW(void *port, const uint16_t *path, int32_t verify)
{
    return run_w(port, path, 0, 1);
}

GX_API int GXExportConfigFile(void *device, const char *path)
{
    return run(device, path, 1, 0);
}

GX_API int GXImportConfigFile(void *device, const char *path, int32_t verify)
{
    return run(device, path, 1, 1);
}

GX_API int GXExportConfigFileW(void *device, const uint16_t *path)
{
    return run_w(device, path, 1, 0);
}

GX_API int GXImportConfigFileW(void *device, const uint16_t *path, int32_t verify)
{
    return run_w(device, path, 1, 1);
}
