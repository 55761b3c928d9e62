/*
 * Stand-in for the image-processing library: tables, colour correction, 8-bit mono and Bayer
 * processing, and static defect correction. The rules a test needs to predict every byte:
 *
 * Rounding: round(x) is half away from zero; clamp(x) limits to 0..255. Every table is 256 bytes,
 * entry i being the output for input i. A call given a NULL table only reports the length (256);
 * given a table with *len < 256 it fails (DX_PARAMETER_INVALID) and reports 256.
 *   Gamma g (0.1..10):        gamma[i]    = round(255 * (i / 255) ^ (1 / g))
 *   Contrast c (-50..100):    contrast[i] = clamp(round(128 + (i - 128) * (100 + c) / 100))
 *   Lightness l (-150..150):  DxCalcCameraLutBuffer gives lut[i] = gamma[contrast[clamp(i + l)]].
 *   Out-of-range parameters give DX_PARAMETER_OUT_OF_BOUND.
 * DxReadLutFile: the file is the table itself, exactly 256 raw bytes; a missing file gives
 *   DX_FILE_OPEN_FAIL, a shorter or longer one DX_FILE_READ_FAIL.
 *
 * Colour correction. The camera's ColorCorrectionParam is a 3x3 matrix M, row by row, entry k a
 *   7-bit two's-complement number in bits 7k..7k+6, in units of 1/32; 0 means identity. A user
 *   matrix is COLOR_TRANSFORM_FACTOR, fGain00..fGain22 row by row. The saturation s (0..128, 64
 *   neutral) is S = (s/64) * I + (1 - s/64) * W, every row of W being the luma weights
 *   (0.299, 0.587, 0.114). The 18-byte cc array is nine int16, row by row, of
 *   round(256 * (S x M)) (256 means 1.0): the matrix first, then the saturation. Applied to a
 *   pixel (R, G, B): out_i = clamp((sum_j cc[i][j] * in_j + 128) >> 8), >> flooring.
 * DxImageImprovmentEx: per pixel, in the given channel order (0: R,G,B bytes; 1: B,G,R), the
 *   camera matrix (saturation 64), then the contrast table, then the gamma table (a NULL table is
 *   skipped); the output keeps the channel order.
 *
 * Neighbourhoods (all processing reads the previous step's whole image, never its own output):
 *   Defective pixels: a pixel is defective when it is more than 32 above the largest or 32 below
 *     the smallest of its same-colour neighbours at distance d left, right, up and down (d = 1 for
 *     mono, 2 for Bayer; neighbours outside the image are left out); it becomes their rounded
 *     mean ((sum + n/2) / n).
 *   Sharpen with factor f (0.1..5): v + f * (v - m), rounded and clamped, m the mean of the four
 *     direct neighbours (coordinates clamped to the image edge).
 *   Denoise: the rounded mean ((sum + 4) / 9) of the 3x3 window, coordinates clamped.
 * DxMono8ImgProcess: defect correction (if set), then the table (if pProLut is set; nLutLength
 *   must be 256), then sharpen (if set). bAccelerate changes nothing here or below.
 * DxRaw8ImgProcess (Bayer, width and height at least 2, emLayOut the colour filter; NONE is
 *   refused with DX_STATUS_NOT_SUPPORTED): defect correction, demosaic by cvType (the converter's,
 *   rule at the top of dx_convert.c), colour correction with parrCC (if set; nCCBufLength must
 *   be 18), table, denoise, sharpen (each per channel, if set), then the output is written as
 *   B,G,R bytes per pixel, rows in reverse order when bFlip is set. With every step off it equals
 *   the converter's Bayer to BGR8 output.
 * DxStaticDefectCorrection: the position buffer is an array of uint32, each a pixel index on the
 *   full sensor, y * nImgWidthMax + x; the image covers sensor columns nImgOffsetX.. and rows
 *   nImgOffsetY..; positions outside it are skipped. The buffer size is in bytes, a non-zero
 *   multiple of 4. Pixels are one byte for 8 actual bits, else one little-endian uint16. The
 *   output is the input with every listed pixel replaced by the rounded mean of its same-colour
 *   neighbours (distance 1 for NONE, 2 for a Bayer filter; left, right, up, down, inside the image)
 *   read from the input (in place, when both buffers are one, earlier replacements are read).
 */
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "dx_stub.h"

#define LUT_LEN 256
#define CC_LEN 18
#define DEFECT_THRESHOLD 32

/* The marshalled layouts of MONO_IMG_PROCESS and COLOR_IMG_PROCESS (natural alignment). */
typedef struct {
    uint8_t bDefectivePixelCorrect, bSharpness, bAccelerate;
    float fSharpFactor;
    const uint8_t *pProLut;
    uint16_t nLutLength;
} mono_img_process;

typedef struct {
    uint8_t bDefectivePixelCorrect, bDenoise, bSharpness, bAccelerate;
    const int16_t *parrCC;
    uint8_t nCCBufLength;
    float fSharpFactor;
    const uint8_t *pProLut;
    uint16_t nLutLength;
    int32_t cvType, emLayOut;
    uint8_t bFlip;
    uint8_t reserved[32];
} color_img_process;

typedef struct {
    uint32_t nImgWidth, nImgHeight, nImgOffsetX, nImgOffsetY, nImgWidthMax;
    int32_t emActualBits, nBayerType;
} static_defect_correction;

typedef struct { float g[9]; } color_transform_factor;

static int clamp8(double v)
{
    return v < 0 ? 0 : v > 255 ? 255 : (int)v;
}

static int clampi(int v, int lo, int hi)
{
    return v < lo ? lo : v > hi ? hi : v;
}

/* Common length protocol of the table calls: 1 means "filled only the length". */
static int lut_prologue(const void *lut, uint32_t *len, int *status)
{
    if (!len) {
        *status = DX_PARAMETER_INVALID;
        return 1;
    }
    uint32_t have = *len;
    *len = LUT_LEN;
    *status = (lut && have < LUT_LEN) ? DX_PARAMETER_INVALID : DX_OK;
    return !lut || *status != DX_OK;
}

static void gamma_lut(double g, uint8_t *lut)
{
    for (int i = 0; i < LUT_LEN; i++)
        lut[i] = (uint8_t)clamp8(round(255.0 * pow(i / 255.0, 1.0 / g)));
}

static void contrast_lut(int c, uint8_t *lut)
{
    for (int i = 0; i < LUT_LEN; i++)
        lut[i] = (uint8_t)clamp8(round(128 + (i - 128) * (100 + c) / 100.0));
}

static int gamma_ok(double g) { return g >= 0.1 && g <= 10.0; }
static int contrast_ok(int c) { return c >= -50 && c <= 100; }

DX_API int DxGetGammatLut(double gamma, uint8_t *lut, int32_t *len)
{
    int status;
    if (!gamma_ok(gamma))
        return DX_PARAMETER_OUT_OF_BOUND;
    if (lut_prologue(lut, (uint32_t *)len, &status))
        return status;
    gamma_lut(gamma, lut);
    return DX_OK;
}

DX_API int DxGetContrastLut(int32_t contrast, uint8_t *lut, int32_t *len)
{
    int status;
    if (!contrast_ok(contrast))
        return DX_PARAMETER_OUT_OF_BOUND;
    if (lut_prologue(lut, (uint32_t *)len, &status))
        return status;
    contrast_lut(contrast, lut);
    return DX_OK;
}

DX_API int DxCalcCameraLutBuffer(int32_t contrast, double gamma, int32_t lightness, uint8_t *lut, uint32_t *len)
{
    int status;
    if (!contrast_ok(contrast) || !gamma_ok(gamma) || lightness < -150 || lightness > 150)
        return DX_PARAMETER_OUT_OF_BOUND;
    if (lut_prologue(lut, len, &status))
        return status;
    uint8_t g[LUT_LEN], c[LUT_LEN];
    gamma_lut(gamma, g);
    contrast_lut(contrast, c);
    for (int i = 0; i < LUT_LEN; i++)
        lut[i] = g[c[clampi(i + lightness, 0, 255)]];
    return DX_OK;
}

DX_API int DxReadLutFile(const char *path, uint8_t *lut, uint32_t *len)
{
    if (!path || !len)
        return DX_PARAMETER_INVALID;
    FILE *f = fopen(path, "rb");
    if (!f)
        return DX_FILE_OPEN_FAIL;
    uint8_t buf[LUT_LEN + 1];
    size_t n = fread(buf, 1, sizeof buf, f);
    fclose(f);
    if (n != LUT_LEN)
        return DX_FILE_READ_FAIL;
    int status;
    if (lut_prologue(lut, len, &status))
        return status;
    memcpy(lut, buf, LUT_LEN);
    return DX_OK;
}

/* cc = round(256 * S(saturation) x M), M row by row. */
static int make_cc(const double m[9], int saturation, int16_t *cc, uint8_t length)
{
    static const double w[3] = { 0.299, 0.587, 0.114 };
    if (!cc || length < CC_LEN)
        return DX_PARAMETER_INVALID;
    if (saturation < 0 || saturation > 128)
        return DX_PARAMETER_OUT_OF_BOUND;
    double s = saturation / 64.0;
    for (int i = 0; i < 3; i++)
        for (int j = 0; j < 3; j++) {
            double v = 0;
            for (int k = 0; k < 3; k++)
                v += ((i == k ? s : 0) + (1 - s) * w[k]) * m[k * 3 + j];
            v = round(256 * v);
            cc[i * 3 + j] = (int16_t)(v < -32768 ? -32768 : v > 32767 ? 32767 : v);
        }
    return DX_OK;
}

static void param_matrix(int64_t param, double m[9])
{
    for (int k = 0; k < 9; k++) {
        int e = (int)(((uint64_t)param >> (7 * k)) & 0x7F);
        m[k] = param ? (e >= 64 ? e - 128 : e) / 32.0 : (k % 4 == 0);
    }
}

DX_API int DxCalcCCParam(int64_t param, int16_t saturation, int16_t *cc, uint8_t length)
{
    double m[9];
    param_matrix(param, m);
    return make_cc(m, saturation, cc, length);
}

DX_API int DxCalcUserSetCCParam(const color_transform_factor *f, int16_t saturation, int16_t *cc, uint8_t length)
{
    double m[9];
    if (!f)
        return DX_PARAMETER_INVALID;
    for (int k = 0; k < 9; k++)
        m[k] = f->g[k];
    return make_cc(m, saturation, cc, length);
}

/* rgb (logical R, G, B) = cc x rgb. */
static void apply_cc(const int16_t *cc, uint8_t *rgb)
{
    int in[3] = { rgb[0], rgb[1], rgb[2] };
    for (int i = 0; i < 3; i++) {
        int v = cc[i * 3] * in[0] + cc[i * 3 + 1] * in[1] + cc[i * 3 + 2] * in[2] + 128;
        rgb[i] = (uint8_t)clampi(v >> 8, 0, 255);
    }
}

DX_API int DxImageImprovmentEx(const uint8_t *in, uint8_t *out, uint32_t w, uint32_t h, int64_t param,
                               const uint8_t *contrast, const uint8_t *gamma, int32_t order)
{
    double m[9];
    int16_t cc[9];
    if (!in || !out || !w || !h || (order != ORDER_RGB && order != ORDER_BGR))
        return DX_PARAMETER_INVALID;
    param_matrix(param, m);
    make_cc(m, 64, cc, CC_LEN);
    for (size_t i = 0, n = (size_t)w * h; i < n; i++) {
        const uint8_t *p = in + 3 * i;
        uint8_t rgb[3] = { p[order ? 2 : 0], p[1], p[order ? 0 : 2] };
        apply_cc(cc, rgb);
        for (int c = 0; c < 3; c++) {
            if (contrast)
                rgb[c] = contrast[rgb[c]];
            if (gamma)
                rgb[c] = gamma[rgb[c]];
        }
        uint8_t *q = out + 3 * i;
        q[0] = rgb[order ? 2 : 0];
        q[1] = rgb[1];
        q[2] = rgb[order ? 0 : 2];
    }
    return DX_OK;
}

/* One channel of an image: pixel (x, y) at p[y * stride + x * step]. */
typedef struct { uint8_t *p; int w, h, step, stride; } plane;

#define AT(pl, x, y) ((pl).p[(size_t)(y) * (pl).stride + (size_t)(x) * (pl).step])
#define ATC(pl, x, y) AT(pl, clampi(x, 0, (pl).w - 1), clampi(y, 0, (pl).h - 1))

/* Mean of the neighbours at distance d (inside the image) of (x, y); returns their count. */
static int cross_mean(plane s, int x, int y, int d, int *mean, int *lo, int *hi)
{
    static const int dx[4] = { -1, 1, 0, 0 }, dy[4] = { 0, 0, -1, 1 };
    int n = 0, sum = 0;
    *lo = 255;
    *hi = 0;
    for (int k = 0; k < 4; k++) {
        int nx = x + dx[k] * d, ny = y + dy[k] * d;
        if (nx < 0 || ny < 0 || nx >= s.w || ny >= s.h)
            continue;
        int v = AT(s, nx, ny);
        sum += v;
        n++;
        *lo = v < *lo ? v : *lo;
        *hi = v > *hi ? v : *hi;
    }
    if (n)
        *mean = (sum + n / 2) / n;
    return n;
}

static void defect_correct(plane s, plane d, int dist)
{
    for (int y = 0; y < s.h; y++)
        for (int x = 0; x < s.w; x++) {
            int v = AT(s, x, y), mean, lo, hi;
            if (cross_mean(s, x, y, dist, &mean, &lo, &hi) && (v > hi + DEFECT_THRESHOLD || v < lo - DEFECT_THRESHOLD))
                v = mean;
            AT(d, x, y) = (uint8_t)v;
        }
}

static void sharpen(plane s, plane d, double f)
{
    for (int y = 0; y < s.h; y++)
        for (int x = 0; x < s.w; x++) {
            int v = AT(s, x, y);
            double m = (ATC(s, x - 1, y) + ATC(s, x + 1, y) + ATC(s, x, y - 1) + ATC(s, x, y + 1)) / 4.0;
            AT(d, x, y) = (uint8_t)clamp8(round(v + f * (v - m)));
        }
}

static void denoise(plane s, plane d)
{
    for (int y = 0; y < s.h; y++)
        for (int x = 0; x < s.w; x++) {
            int sum = 0;
            for (int j = -1; j <= 1; j++)
                for (int i = -1; i <= 1; i++)
                    sum += ATC(s, x + i, y + j);
            AT(d, x, y) = (uint8_t)((sum + 4) / 9);
        }
}

/* Runs one neighbourhood step over every channel of buf (w x h x ch) through tmp. */
static void each_channel(uint8_t *buf, uint8_t *tmp, int w, int h, int ch, int what, double f)
{
    memcpy(tmp, buf, (size_t)w * h * ch);
    for (int c = 0; c < ch; c++) {
        plane s = { tmp + c, w, h, ch, w * ch }, d = { buf + c, w, h, ch, w * ch };
        if (what == 0)
            denoise(s, d);
        else
            sharpen(s, d, f);
    }
}

static int lut_ok(const uint8_t *lut, uint16_t len)
{
    return !lut || len == LUT_LEN;
}

static int sharp_ok(uint8_t on, float f)
{
    return !on || (f >= 0.1f - 1e-6f && f <= 5.0f + 1e-6f);
}

DX_API int DxMono8ImgProcess(const uint8_t *in, uint8_t *out, uint32_t w, uint32_t h, const mono_img_process *p)
{
    if (!in || !out || !p || !w || !h || !lut_ok(p->pProLut, p->nLutLength))
        return DX_PARAMETER_INVALID;
    if (!sharp_ok(p->bSharpness, p->fSharpFactor))
        return DX_PARAMETER_OUT_OF_BOUND;
    size_t n = (size_t)w * h;
    uint8_t *a = malloc(n), *b = malloc(n);
    if (!a || !b) {
        free(a);
        free(b);
        return DX_NOT_ENOUGH_SYSTEM_MEMORY;
    }
    memcpy(a, in, n);
    if (p->bDefectivePixelCorrect)
        defect_correct((plane){ (uint8_t *)in, (int)w, (int)h, 1, (int)w }, (plane){ a, (int)w, (int)h, 1, (int)w }, 1);
    for (size_t i = 0; p->pProLut && i < n; i++)
        a[i] = p->pProLut[a[i]];
    if (p->bSharpness)
        each_channel(a, b, (int)w, (int)h, 1, 1, p->fSharpFactor);
    memcpy(out, a, n);
    free(a);
    free(b);
    return DX_OK;
}

DX_API int DxRaw8ImgProcess(const uint8_t *in, uint8_t *out, uint32_t w, uint32_t h, const color_img_process *p)
{
    if (!in || !out || !p || w < 2 || h < 2 || !lut_ok(p->pProLut, p->nLutLength)
        || (p->parrCC && p->nCCBufLength != CC_LEN))
        return DX_PARAMETER_INVALID;
    if (p->emLayOut < CF_BAYERRG || p->emLayOut > CF_BAYERBG)
        return DX_STATUS_NOT_SUPPORTED;
    if ((p->cvType != CVT_NEIGHBOUR && p->cvType != CVT_BILINEAR) || !sharp_ok(p->bSharpness, p->fSharpFactor))
        return DX_PARAMETER_OUT_OF_BOUND;
    size_t n = (size_t)w * h;
    uint8_t *raw = malloc(n), *rgb = malloc(3 * n), *tmp = malloc(3 * n);
    if (!raw || !rgb || !tmp) {
        free(raw);
        free(rgb);
        free(tmp);
        return DX_NOT_ENOUGH_SYSTEM_MEMORY;
    }
    memcpy(raw, in, n);
    if (p->bDefectivePixelCorrect)
        defect_correct((plane){ (uint8_t *)in, (int)w, (int)h, 1, (int)w }, (plane){ raw, (int)w, (int)h, 1, (int)w }, 2);
    dx_demosaic(raw, rgb, w, h, p->emLayOut, p->cvType);
    for (size_t i = 0; i < n; i++) {
        if (p->parrCC)
            apply_cc(p->parrCC, rgb + 3 * i);
        for (int c = 0; p->pProLut && c < 3; c++)
            rgb[3 * i + c] = p->pProLut[rgb[3 * i + c]];
    }
    if (p->bDenoise)
        each_channel(rgb, tmp, (int)w, (int)h, 3, 0, 0);
    if (p->bSharpness)
        each_channel(rgb, tmp, (int)w, (int)h, 3, 1, p->fSharpFactor);
    for (uint32_t y = 0; y < h; y++) {
        const uint8_t *s = rgb + (size_t)y * w * 3;
        uint8_t *d = out + (size_t)(p->bFlip ? h - 1 - y : y) * w * 3;
        for (uint32_t x = 0; x < w; x++, s += 3, d += 3) {
            d[0] = s[2];
            d[1] = s[1];
            d[2] = s[0];
        }
    }
    free(raw);
    free(rgb);
    free(tmp);
    return DX_OK;
}

DX_API int DxStaticDefectCorrection(const void *in, void *out, static_defect_correction st, const uint32_t *pos, uint32_t size)
{
    int bits = st.emActualBits;
    if (!in || !out || !pos || !size || size % 4 || !st.nImgWidth || !st.nImgHeight
        || (uint64_t)st.nImgOffsetX + st.nImgWidth > st.nImgWidthMax
        || st.nBayerType < CF_NONE || st.nBayerType > CF_BAYERBG)
        return DX_PARAMETER_INVALID;
    if (bits != 8 && bits != 10 && bits != 12 && bits != 14 && bits != 16)
        return DX_PARAMETER_OUT_OF_BOUND;
    int bytes = bits == 8 ? 1 : 2, d = st.nBayerType == CF_NONE ? 1 : 2;
    int w = (int)st.nImgWidth, h = (int)st.nImgHeight;
    if (in != out)
        memmove(out, in, (size_t)w * h * bytes);
    const uint8_t *s8 = in;
    const uint16_t *s16 = in;
    for (uint32_t k = 0; k < size / 4; k++) {
        int64_t x = (int64_t)(pos[k] % st.nImgWidthMax) - st.nImgOffsetX;
        int64_t y = (int64_t)(pos[k] / st.nImgWidthMax) - st.nImgOffsetY;
        if (x < 0 || y < 0 || x >= w || y >= h)
            continue;
        static const int dx[4] = { -1, 1, 0, 0 }, dy[4] = { 0, 0, -1, 1 };
        uint32_t sum = 0, n = 0;
        for (int i = 0; i < 4; i++) {
            int64_t nx = x + dx[i] * d, ny = y + dy[i] * d;
            if (nx < 0 || ny < 0 || nx >= w || ny >= h)
                continue;
            sum += bytes == 1 ? s8[ny * w + nx] : s16[ny * w + nx];
            n++;
        }
        if (!n)
            continue;
        if (bytes == 1)
            ((uint8_t *)out)[y * w + x] = (uint8_t)((sum + n / 2) / n);
        else
            ((uint16_t *)out)[y * w + x] = (uint16_t)((sum + n / 2) / n);
    }
    return DX_OK;
}
