/*
 * Stand-in for the image-processing library: flat-field correction. The rules:
 *
 * A handle (DxFFCCreate, freed by DxFFCDestroy) holds a frame count n (1..16, 1 at creation;
 * DxFFCSetFrameCount also starts a new set) and running sums of the bright and dark frames given so
 * far. Each DxFFCCalculate adds one bright and one dark RAW8 frame to the set and writes the
 * coefficients of the mean of the frames in the set; after n frames the next call starts a new
 * set, as does a call with another format, width or height, and a call that fails.
 *
 * Parameters (GX_FLAT_FIELD_CORRECTION_PARAMETER): emPixelFormat Mono8 or an 8-bit Bayer format
 * (else DX_STATUS_NOT_SUPPORTED); width and height > 0; block size B 1..256, even for Bayer;
 * expected grey E 1..255 (else DX_PARAMETER_OUT_OF_BOUND). The image is cut into blocks of B x B
 * pixels (those at the right and bottom edges may be smaller), and each block into phases: one for
 * mono, four for Bayer (phase (x & 1) + 2 * (y & 1)). For each block and phase, with Bm and Dm the
 * mean bright and dark values of its pixels: dark = Dm, gain = E / (Bm - Dm); a block whose bright
 * mean is not above its dark mean fails the call (DX_PARAMETER_INVALID).
 *
 * Coefficient buffer (its size from DxFFCGetCoefficientsSize; a smaller *size is refused and told
 * the size needed): a header of eight int32 - magic 0x31434646 ("FFC1"), width, height, block
 * size, phases, block columns, block rows, 0 - then for each block row, block column and phase a
 * float dark and a float gain. Size = 32 + rows * columns * phases * 8.
 *
 * DxFlatFieldCorrection: width and height must match the coefficients; pixels are one byte for
 * 8 actual bits, else a little-endian uint16 holding that many bits (10, 12, 14, 16), the dark
 * scaled by 2^(bits - 8). out = clamp(round((in - dark) * gain), 0, 2^bits - 1).
 */
#include <math.h>
#include <stdlib.h>
#include <string.h>
#include "dx_stub.h"

#define FFC_MAGIC 0x31434646u
#define FFC_HANDLE_MAGIC 0x48434646u
#define FFC_HEADER 32
#define FFC_MAX_FRAMES 16

typedef struct {
    const uint8_t *pBrightBuf, *pDarkBuf;
    int32_t emPixelFormat, nImgWid, nImgHei, nFFCBlockSize, nFFCExpectedGray;
    int32_t arrReserved[64];
} ffc_param;

typedef struct {
    uint32_t magic;
    uint16_t frames;    /* frame count of a set */
    uint16_t taken;     /* frames in the current set */
    int32_t format, w, h;
    uint32_t *bright, *dark;
} dx_ffc;

typedef struct {
    int32_t magic, w, h, block, phases, cols, rows, zero;
} ffc_header;

static dx_ffc *ffc_from(void *handle)
{
    dx_ffc *f = handle;
    return (f && f->magic == FFC_HANDLE_MAGIC) ? f : NULL;
}

static void ffc_reset(dx_ffc *f)
{
    free(f->bright);
    free(f->dark);
    f->bright = f->dark = NULL;
    f->taken = 0;
}

DX_API int DxFFCCreate(void **handle)
{
    if (!handle)
        return DX_PARAMETER_INVALID;
    dx_ffc *f = calloc(1, sizeof *f);
    if (!f)
        return DX_NOT_ENOUGH_SYSTEM_MEMORY;
    f->magic = FFC_HANDLE_MAGIC;
    f->frames = 1;
    *handle = f;
    return DX_OK;
}

DX_API int DxFFCDestroy(void *handle)
{
    dx_ffc *f = ffc_from(handle);
    if (!f)
        return DX_PARAMETER_INVALID;
    ffc_reset(f);
    f->magic = 0;
    free(f);
    return DX_OK;
}

DX_API int DxFFCSetFrameCount(void *handle, uint16_t count)
{
    dx_ffc *f = ffc_from(handle);
    if (!f)
        return DX_PARAMETER_INVALID;
    if (count < 1 || count > FFC_MAX_FRAMES)
        return DX_PARAMETER_OUT_OF_BOUND;
    ffc_reset(f);
    f->frames = count;
    return DX_OK;
}

static int is_bayer8(int32_t pf)
{
    return pf == PF_BAYER_GR8 || pf == PF_BAYER_RG8 || pf == PF_BAYER_GB8 || pf == PF_BAYER_BG8;
}

/* Checks the parameters and fills the header; returns a DX status. */
static int ffc_layout(const ffc_param *p, ffc_header *hd, int32_t *size)
{
    if (!p || !size)
        return DX_PARAMETER_INVALID;
    if (p->emPixelFormat != PF_MONO8 && !is_bayer8(p->emPixelFormat))
        return DX_STATUS_NOT_SUPPORTED;
    int b = p->nFFCBlockSize, phases = is_bayer8(p->emPixelFormat) ? 4 : 1;
    if (p->nImgWid <= 0 || p->nImgHei <= 0)
        return DX_PARAMETER_INVALID;
    if (b < 1 || b > 256 || (phases == 4 && (b & 1)) || p->nFFCExpectedGray < 1 || p->nFFCExpectedGray > 255)
        return DX_PARAMETER_OUT_OF_BOUND;
    *hd = (ffc_header){ (int32_t)FFC_MAGIC, p->nImgWid, p->nImgHei, b, phases,
                        (p->nImgWid + b - 1) / b, (p->nImgHei + b - 1) / b, 0 };
    int64_t need = FFC_HEADER + (int64_t)hd->cols * hd->rows * phases * 8;
    if (need > INT32_MAX)
        return DX_PARAMETER_OUT_OF_BOUND;
    *size = (int32_t)need;
    return DX_OK;
}

/* Index of the coefficient pair of pixel (x, y). */
static size_t ffc_index(const ffc_header *hd, int x, int y)
{
    size_t cell = (size_t)(y / hd->block) * hd->cols + (size_t)(x / hd->block);
    return cell * hd->phases + (hd->phases == 4 ? (x & 1) + 2 * (y & 1) : 0);
}

DX_API int DxFFCGetCoefficientsSize(void *handle, const ffc_param *p, int32_t *size)
{
    ffc_header hd;
    if (!ffc_from(handle))
        return DX_PARAMETER_INVALID;
    return ffc_layout(p, &hd, size);
}

DX_API int DxFFCCalculate(void *handle, const ffc_param *p, void *coeff, int32_t *size)
{
    dx_ffc *f = ffc_from(handle);
    ffc_header hd;
    int32_t need;
    if (!f || !p || !size)
        return DX_PARAMETER_INVALID;
    int st = ffc_layout(p, &hd, &need);
    if (st)
        return st;
    if (!p->pBrightBuf || !p->pDarkBuf || !coeff || *size < need) {
        *size = need;
        return DX_PARAMETER_INVALID;
    }
    *size = need;
    size_t n = (size_t)hd.w * hd.h, cells = (size_t)hd.cols * hd.rows * hd.phases;
    if (f->taken == f->frames || f->format != p->emPixelFormat || f->w != hd.w || f->h != hd.h)
        ffc_reset(f);
    if (!f->bright) {
        f->bright = calloc(n, sizeof *f->bright);
        f->dark = calloc(n, sizeof *f->dark);
        f->format = p->emPixelFormat;
        f->w = hd.w;
        f->h = hd.h;
        if (!f->bright || !f->dark) {
            ffc_reset(f);
            return DX_NOT_ENOUGH_SYSTEM_MEMORY;
        }
    }
    for (size_t i = 0; i < n; i++) {
        f->bright[i] += p->pBrightBuf[i];
        f->dark[i] += p->pDarkBuf[i];
    }
    f->taken++;

    double *sb = calloc(cells, sizeof *sb), *sd = calloc(cells, sizeof *sd);
    uint32_t *cnt = calloc(cells, sizeof *cnt);
    if (!sb || !sd || !cnt)
        st = DX_NOT_ENOUGH_SYSTEM_MEMORY;
    for (int y = 0; !st && y < hd.h; y++)
        for (int x = 0; x < hd.w; x++) {
            size_t k = ffc_index(&hd, x, y), i = (size_t)y * hd.w + x;
            sb[k] += f->bright[i];
            sd[k] += f->dark[i];
            cnt[k] += f->taken;
        }
    float *out = (float *)((uint8_t *)coeff + FFC_HEADER);
    for (size_t k = 0; !st && k < cells; k++) {
        double bm = cnt[k] ? sb[k] / cnt[k] : 1, dm = cnt[k] ? sd[k] / cnt[k] : 0;
        if (bm <= dm)
            st = DX_PARAMETER_INVALID;
        out[2 * k] = (float)dm;
        out[2 * k + 1] = (float)(p->nFFCExpectedGray / (bm - dm));
    }
    free(sb);
    free(sd);
    free(cnt);
    if (st)
        ffc_reset(f);
    else
        memcpy(coeff, &hd, sizeof hd);
    return st;
}

DX_API int DxFlatFieldCorrection(const void *in, void *out, int32_t bits, uint32_t w, uint32_t h,
                                 const void *coeff, int32_t *size)
{
    ffc_header hd;
    if (!in || !out || !coeff || !size || *size < FFC_HEADER)
        return DX_PARAMETER_INVALID;
    memcpy(&hd, coeff, sizeof hd);
    if ((uint32_t)hd.magic != FFC_MAGIC || (uint32_t)hd.w != w || (uint32_t)hd.h != h || hd.block < 1
        || (hd.phases != 1 && hd.phases != 4) || hd.cols != (hd.w + hd.block - 1) / hd.block
        || hd.rows != (hd.h + hd.block - 1) / hd.block
        || *size < FFC_HEADER + (int64_t)hd.cols * hd.rows * hd.phases * 8)
        return DX_PARAMETER_INVALID;
    if (bits != 8 && bits != 10 && bits != 12 && bits != 14 && bits != 16)
        return DX_PARAMETER_OUT_OF_BOUND;
    const float *c = (const float *)((const uint8_t *)coeff + FFC_HEADER);
    double scale = (double)(1 << (bits - 8)), max = (double)((1 << bits) - 1);
    for (int y = 0; y < hd.h; y++)
        for (int x = 0; x < hd.w; x++) {
            size_t k = ffc_index(&hd, x, y), i = (size_t)y * hd.w + x;
            double v = bits == 8 ? ((const uint8_t *)in)[i] : ((const uint16_t *)in)[i];
            v = round((v - c[2 * k] * scale) * c[2 * k + 1]);
            v = v < 0 ? 0 : v > max ? max : v;
            if (bits == 8)
                ((uint8_t *)out)[i] = (uint8_t)v;
            else
                ((uint16_t *)out)[i] = (uint16_t)v;
        }
    return DX_OK;
}
