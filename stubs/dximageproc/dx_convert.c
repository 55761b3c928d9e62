/*
 * Stand-in for the image-processing library: pixel format conversion.
 * DxImageFormatConvertGetBufferSizeForConversion, DxImageFormatConvert (with the settings of a
 * converter handle, see dx_convert_handle.c), DxRaw16toRaw8 and DxRaw8toRGB24.
 *
 * Sizes: an image of format F, W x H, takes (W * H * bpp(F) + 7) / 8 bytes, bpp(F) being bits
 * 16-23 of the PFNC code (Mono8 1, Mono10/12/16 and Bayer10/12 2, packed formats 1.5, RGB8 and
 * BGR8 3, RGBA8 and BGRA8 4, YUV422_8 2 bytes per pixel). Rows are not padded. Formats not in
 * dx_stub.h, PF_UNDEFINED, a zero width or height, or a size above 2^31 - 1: non-zero status.
 *
 * Inputs (sample depth d, storage):
 *   Mono8, Bayer??8: d = 8, one byte per pixel.
 *   Mono10/12/16, Bayer??10/12: d = 10/12/16, a little-endian 16-bit word per pixel.
 *   Mono10Packed, Mono12Packed, Bayer??12Packed: two pixels p0, p1 (row-major order over the
 *     whole image) in 3 bytes B0 B1 B2 (GigE Vision packing); an odd last pixel uses B0, B1:
 *       12-bit: B0 = p0 >> 4, B1 = (p0 & 0xF) | ((p1 & 0xF) << 4), B2 = p1 >> 4
 *       10-bit: B0 = p0 >> 2, B1 = (p0 & 0x3) | ((p1 & 0x3) << 4), B2 = p1 >> 2
 *   RGB8, BGR8: d = 8, three bytes per pixel in R,G,B and B,G,R order.
 *   YUV422_8 and the 4-channel formats are not converted from.
 * Valid bits n (converter setting, GX_BIT_n_m): a sample s of depth d > 8 becomes
 * (s >> n) & 0xFF, i.e. bits n..n+7 are kept; n + 8 > d is refused (an 8-bit input takes only
 * n = 0). DxRaw16toRaw8 applies the same to 16-bit words, any n in 0..8.
 *
 * Outputs (all 8 bits per sample) and what each input gives:
 *   MONO8:        from mono or Bayer inputs, the reduced samples as they are (no demosaic).
 *   BayerXX8:     from a Bayer input of the same colour filter only, the reduced samples.
 *   RGB8, BGR8:   mono: R = G = B = the reduced sample; Bayer: demosaiced (below);
 *                 RGB8/BGR8: the channels reordered. RGBA8, BGRA8 the same, with the
 *                 converter's alpha value as the 4th byte of each pixel.
 *   Anything else (mono or colour to Bayer, Bayer to another filter, colour to MONO8, YUV):
 *   DX_STATUS_NOT_SUPPORTED.
 * Demosaic (after reduction to 8 bits, before flipping), colour filter from the source format
 * (RG: R G / G B, GB: G B / R G, GR: G R / B G, BG: B G / G R, rows 0 / 1 of each 2x2 cell,
 * cells start at even x, y). Width and height must be at least 2.
 *   NEIGHBOUR (0): every pixel of a 2x2 cell gets the cell's R, its B, and G = (G1 + G2) / 2
 *     (integer division). A last odd column (row) forms its cell with the column (row) before.
 *   BILINEAR (1): a pixel keeps its own colour; each other colour is the integer mean
 *     (sum / count) of the samples of that colour among its 8 neighbours, coordinates outside
 *     the image mirrored (x = -1 reads x = 1, x = W reads x = W - 2), which keeps their colour.
 * Flip: output row y is row H - 1 - y of the converted image.
 * The 3D calibration buffer and Y step of the handle belong to 3D point-cloud formats, which
 * this stand-in does not convert; they change no result here.
 * DxRaw8toRGB24: an 8-bit image of the given colour filter (NONE = mono) to 3 bytes per pixel in
 * B,G,R order (as BGR8 above), with the given interpolation and flip.
 * Refused with a non-zero status: null buffers, bad handles, zero sizes, an input or output
 * buffer smaller than its image's size, an unset output format, valid bits that do not fit.
 */
#include <stdlib.h>
#include <string.h>
#include "dx_stub.h"

enum { L_BYTE, L_WORD, L_PACK10, L_PACK12, L_RGB, L_BGR, L_RGBA, L_BGRA, L_NONE };

typedef struct { int32_t pf; int depth; int layout; int cfa; } fmt_info;

static const fmt_info formats[] = {
    { PF_MONO8, 8, L_BYTE, CF_NONE }, { PF_MONO10, 10, L_WORD, CF_NONE },
    { PF_MONO12, 12, L_WORD, CF_NONE }, { PF_MONO16, 16, L_WORD, CF_NONE },
    { PF_MONO10_PACKED, 10, L_PACK10, CF_NONE }, { PF_MONO12_PACKED, 12, L_PACK12, CF_NONE },
    { PF_BAYER_GR8, 8, L_BYTE, CF_BAYERGR }, { PF_BAYER_RG8, 8, L_BYTE, CF_BAYERRG },
    { PF_BAYER_GB8, 8, L_BYTE, CF_BAYERGB }, { PF_BAYER_BG8, 8, L_BYTE, CF_BAYERBG },
    { PF_BAYER_GR10, 10, L_WORD, CF_BAYERGR }, { PF_BAYER_RG10, 10, L_WORD, CF_BAYERRG },
    { PF_BAYER_GB10, 10, L_WORD, CF_BAYERGB }, { PF_BAYER_BG10, 10, L_WORD, CF_BAYERBG },
    { PF_BAYER_GR12, 12, L_WORD, CF_BAYERGR }, { PF_BAYER_RG12, 12, L_WORD, CF_BAYERRG },
    { PF_BAYER_GB12, 12, L_WORD, CF_BAYERGB }, { PF_BAYER_BG12, 12, L_WORD, CF_BAYERBG },
    { PF_BAYER_GR12_PACKED, 12, L_PACK12, CF_BAYERGR }, { PF_BAYER_RG12_PACKED, 12, L_PACK12, CF_BAYERRG },
    { PF_BAYER_GB12_PACKED, 12, L_PACK12, CF_BAYERGB }, { PF_BAYER_BG12_PACKED, 12, L_PACK12, CF_BAYERBG },
    { PF_RGB8, 8, L_RGB, CF_NONE }, { PF_BGR8, 8, L_BGR, CF_NONE },
    { PF_RGBA8, 8, L_RGBA, CF_NONE }, { PF_BGRA8, 8, L_BGRA, CF_NONE },
    { PF_YUV422_8, 8, L_NONE, CF_NONE },
};

static const fmt_info *find_format(int32_t pf)
{
    for (size_t i = 0; i < sizeof formats / sizeof formats[0]; i++)
        if (formats[i].pf == pf)
            return &formats[i];
    return NULL;
}

/* Byte size of a W x H image of the format, or -1 when it cannot be given. */
static int64_t image_size(const fmt_info *f, uint32_t w, uint32_t h)
{
    if (!f || !w || !h)
        return -1;
    int64_t size = ((int64_t)w * h * PF_BPP(f->pf) + 7) / 8;
    return size > INT32_MAX ? -1 : size;
}

/* Colour (0 R, 1 G, 2 B) at (x, y) under a colour filter, cfa_tab[cfa][y & 1][x & 1]. */
static const uint8_t cfa_tab[5][2][2] = {
    { { 1, 1 }, { 1, 1 } },
    { { 0, 1 }, { 1, 2 } },   /* RG */
    { { 1, 2 }, { 0, 1 } },   /* GB */
    { { 1, 0 }, { 2, 1 } },   /* GR */
    { { 2, 1 }, { 1, 0 } },   /* BG */
};

static uint32_t mirror(int64_t v, uint32_t n)
{
    return v < 0 ? 1 : v >= n ? n - 2 : (uint32_t)v;
}

/* Bayer plane to R,G,B triplets; the caller has checked w, h >= 2. */
void dx_demosaic(const uint8_t *raw, uint8_t *rgb, uint32_t w, uint32_t h, int cfa, int type)
{
    for (uint32_t y = 0; y < h; y++) {
        for (uint32_t x = 0; x < w; x++) {
            uint8_t *o = rgb + ((size_t)y * w + x) * 3;
            if (type == CVT_NEIGHBOUR) {
                uint32_t x0 = x & ~1u, y0 = y & ~1u;
                uint32_t xs[2] = { x0, x0 + 1 < w ? x0 + 1 : x0 - 1 };
                uint32_t ys[2] = { y0, y0 + 1 < h ? y0 + 1 : y0 - 1 };
                unsigned g = 0;
                for (int j = 0; j < 2; j++)
                    for (int i = 0; i < 2; i++) {
                        uint8_t v = raw[(size_t)ys[j] * w + xs[i]];
                        int c = cfa_tab[cfa][ys[j] & 1][xs[i] & 1];
                        if (c == 1)
                            g += v;
                        else
                            o[c] = v;
                    }
                o[1] = (uint8_t)(g / 2);
            } else {
                unsigned sum[3] = { 0, 0, 0 }, cnt[3] = { 0, 0, 0 };
                for (int dy = -1; dy <= 1; dy++)
                    for (int dx = -1; dx <= 1; dx++) {
                        if (!dx && !dy)
                            continue;
                        uint32_t xx = mirror((int64_t)x + dx, w), yy = mirror((int64_t)y + dy, h);
                        int c = cfa_tab[cfa][yy & 1][xx & 1];
                        sum[c] += raw[(size_t)yy * w + xx];
                        cnt[c]++;
                    }
                int own = cfa_tab[cfa][y & 1][x & 1];
                for (int c = 0; c < 3; c++)
                    o[c] = c == own ? raw[(size_t)y * w + x] : (uint8_t)(sum[c] / cnt[c]);
            }
        }
    }
}

/*
 * Writes a plane (one byte per pixel, rgb == NULL) or R,G,B triplets into out in the output
 * layout, reversing the rows when flip is set.
 */
static void write_out(const uint8_t *plane, const uint8_t *rgb, uint8_t *out, int layout,
                      uint32_t w, uint32_t h, int flip, uint8_t alpha)
{
    static const int order[8][3] = { [L_RGB] = { 0, 1, 2 }, [L_BGR] = { 2, 1, 0 },
                                     [L_RGBA] = { 0, 1, 2 }, [L_BGRA] = { 2, 1, 0 } };
    int ch = layout == L_BYTE ? 1 : (layout == L_RGBA || layout == L_BGRA) ? 4 : 3;
    for (uint32_t y = 0; y < h; y++) {
        size_t src = (size_t)(flip ? h - 1 - y : y) * w;
        uint8_t *o = out + (size_t)y * w * ch;
        for (uint32_t x = 0; x < w; x++, o += ch) {
            if (ch == 1) {
                o[0] = plane[src + x];
                continue;
            }
            for (int c = 0; c < 3; c++)
                o[c] = rgb ? rgb[(src + x) * 3 + order[layout][c]] : plane[src + x];
            if (ch == 4)
                o[3] = alpha;
        }
    }
}

/* Reads a mono or Bayer input into one byte per pixel, keeping bits n..n+7. */
static void reduce(const uint8_t *in, const fmt_info *f, uint8_t *plane, size_t count, int n)
{
    for (size_t i = 0; i < count; i++) {
        const uint8_t *b = in + (i / 2) * 3;
        unsigned s;
        switch (f->layout) {
        case L_BYTE: s = in[i]; break;
        case L_WORD: s = in[2 * i] | (unsigned)in[2 * i + 1] << 8; break;
        case L_PACK12: s = (i & 1) ? (unsigned)b[2] << 4 | b[1] >> 4 : (unsigned)b[0] << 4 | (b[1] & 0xF); break;
        default: s = (i & 1) ? (unsigned)b[2] << 2 | ((b[1] >> 4) & 0x3) : (unsigned)b[0] << 2 | (b[1] & 0x3); break;
        }
        plane[i] = (uint8_t)(s >> n);
    }
}

DX_API int DxImageFormatConvertGetBufferSizeForConversion(void *handle, int32_t format, uint32_t width,
                                                           uint32_t height, int32_t *size)
{
    if (!dx_convert_from(handle) || !size)
        return DX_PARAMETER_INVALID;
    int64_t n = image_size(find_format(format), width, height);
    if (n < 0)
        return DX_STATUS_NOT_SUPPORTED;
    *size = (int32_t)n;
    return DX_OK;
}

DX_API int DxImageFormatConvert(void *handle, const void *input, int32_t input_size, void *output,
                                int32_t output_size, int32_t in_format, uint32_t width, uint32_t height,
                                int32_t flip)
{
    dx_convert *c = dx_convert_from(handle);
    if (!c || !input || !output || !width || !height)
        return DX_PARAMETER_INVALID;
    const fmt_info *fi = find_format(in_format), *fo = find_format(c->out_format);
    int64_t in_need = image_size(fi, width, height), out_need = image_size(fo, width, height);
    if (in_need < 0 || out_need < 0)
        return DX_STATUS_NOT_SUPPORTED;
    if (input_size < in_need || output_size < out_need)
        return DX_PARAMETER_OUT_OF_BOUND;

    int in_colour = fi->layout == L_RGB || fi->layout == L_BGR;
    int out_colour = fo->layout != L_BYTE;
    int ok;
    if (fi->layout == L_NONE || fi->layout == L_RGBA || fi->layout == L_BGRA)
        ok = 0;
    else if (fo->pf == PF_MONO8)
        ok = !in_colour;
    else if (!out_colour)
        ok = fi->cfa != CF_NONE && fi->cfa == fo->cfa;
    else
        ok = 1;
    if (!ok)
        return DX_STATUS_NOT_SUPPORTED;
    if (c->valid_bits + 8 > fi->depth)
        return DX_PARAMETER_OUT_OF_BOUND;
    if (fi->cfa != CF_NONE && out_colour && (width < 2 || height < 2))
        return DX_STATUS_NOT_SUPPORTED;

    size_t count = (size_t)width * height;
    uint8_t *tmp = malloc(count * 4);
    if (!tmp)
        return DX_NOT_ENOUGH_SYSTEM_MEMORY;
    uint8_t *plane = tmp, *rgb = NULL;
    if (in_colour) {
        rgb = tmp;
        write_out(NULL, input, rgb, fi->layout, width, height, 0, 0);   /* B,G,R swaps to R,G,B */
    } else {
        reduce(input, fi, plane, count, c->valid_bits);
        if (fi->cfa != CF_NONE && out_colour) {
            rgb = tmp + count;
            dx_demosaic(plane, rgb, width, height, fi->cfa, c->interpolation);
        }
    }
    write_out(plane, rgb, output, fo->layout, width, height, flip, c->alpha);
    free(tmp);
    return DX_OK;
}

DX_API int DxRaw16toRaw8(const void *input, void *output, uint32_t width, uint32_t height, int32_t valid_bits)
{
    if (!input || !output || !width || !height)
        return DX_PARAMETER_INVALID;
    if (valid_bits < 0 || valid_bits > 8)
        return DX_PARAMETER_OUT_OF_BOUND;
    static const fmt_info word16 = { PF_MONO16, 16, L_WORD, CF_NONE };
    reduce(input, &word16, output, (size_t)width * height, valid_bits);
    return DX_OK;
}

DX_API int DxRaw8toRGB24(const void *input, void *output, uint32_t width, uint32_t height,
                         int32_t type, int32_t cfa, int32_t flip)
{
    if (!input || !output || !width || !height)
        return DX_PARAMETER_INVALID;
    if ((type != CVT_NEIGHBOUR && type != CVT_BILINEAR) || cfa < CF_NONE || cfa > CF_BAYERBG)
        return DX_PARAMETER_OUT_OF_BOUND;
    if (cfa != CF_NONE && (width < 2 || height < 2))
        return DX_STATUS_NOT_SUPPORTED;
    uint8_t *rgb = NULL;
    if (cfa != CF_NONE) {
        rgb = malloc((size_t)width * height * 3);
        if (!rgb)
            return DX_NOT_ENOUGH_SYSTEM_MEMORY;
        dx_demosaic(input, rgb, width, height, cfa, type);
    }
    write_out(input, rgb, output, L_BGR, width, height, flip, 0);
    free(rgb);
    return DX_OK;
}
