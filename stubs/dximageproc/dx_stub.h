/*
 * Stand-in for the image-processing library (libDxImageProc): shared declarations.
 * Written from the callers in src/ (DxImageProc.cs and its users); it does the real pixel work
 * in plain C. The codes below mirror GX_PIXEL_FORMAT_ENTRY, GX_VALID_BIT_LIST,
 * GX_BAYER_CONVERT_TYPE_LIST, GX_PIXEL_COLOR_FILTER and DX_STATUS of the C# side.
 */
#ifndef DX_STUB_H
#define DX_STUB_H

#include <stdint.h>
#include <stddef.h>

#define DX_API __attribute__((visibility("default")))

enum {
    DX_OK = 0,
    DX_PARAMETER_INVALID = -101,
    DX_PARAMETER_OUT_OF_BOUND = -102,
    DX_NOT_ENOUGH_SYSTEM_MEMORY = -103,
    DX_STATUS_NOT_SUPPORTED = -105,
    DX_FILE_OPEN_FAIL = -108,
    DX_FILE_READ_FAIL = -109,
};

enum {
    PF_UNDEFINED = 0,
    PF_MONO8 = 0x01080001, PF_MONO10 = 0x01100003, PF_MONO12 = 0x01100005, PF_MONO16 = 0x01100007,
    PF_MONO10_PACKED = 0x010C0004, PF_MONO12_PACKED = 0x010C0006,
    PF_BAYER_GR8 = 0x01080008, PF_BAYER_RG8 = 0x01080009, PF_BAYER_GB8 = 0x0108000A, PF_BAYER_BG8 = 0x0108000B,
    PF_BAYER_GR10 = 0x0110000C, PF_BAYER_RG10 = 0x0110000D, PF_BAYER_GB10 = 0x0110000E, PF_BAYER_BG10 = 0x0110000F,
    PF_BAYER_GR12 = 0x01100010, PF_BAYER_RG12 = 0x01100011, PF_BAYER_GB12 = 0x01100012, PF_BAYER_BG12 = 0x01100013,
    PF_BAYER_GR12_PACKED = 0x010C002A, PF_BAYER_RG12_PACKED = 0x010C002B,
    PF_BAYER_GB12_PACKED = 0x010C002C, PF_BAYER_BG12_PACKED = 0x010C002D,
    PF_RGB8 = 0x02180014, PF_BGR8 = 0x02180015, PF_RGBA8 = 0x02200016, PF_BGRA8 = 0x02200017,
    PF_YUV422_8 = 0x0210001F,
};

/* GX_PIXEL_COLOR_FILTER */
enum { CF_NONE = 0, CF_BAYERRG = 1, CF_BAYERGB = 2, CF_BAYERGR = 3, CF_BAYERBG = 4 };
/* GX_BAYER_CONVERT_TYPE_LIST */
enum { CVT_NEIGHBOUR = 0, CVT_BILINEAR = 1 };
/* GX_VALID_BIT_LIST: GX_BIT_n_m is n (keeps bits n..n+7) */
/* DX_RGB_CHANNEL_ORDER */
enum { ORDER_RGB = 0, ORDER_BGR = 1 };

/* Bits per pixel of a PFNC code (bits 16-23). */
#define PF_BPP(pf) (((uint32_t)(pf) >> 16) & 0xFF)

/* A format converter: the settings DxImageFormatConvert works with. */
typedef struct dx_convert {
    uint32_t magic;
    int32_t out_format;         /* PF_UNDEFINED until set */
    int32_t interpolation;      /* CVT_* */
    int32_t valid_bits;         /* 0..8 */
    uint8_t alpha;
    const void *calib;          /* 3D calibration buffer, kept as given */
    int32_t calib_size;
    double y_step;
} dx_convert;

#define DX_CONVERT_MAGIC 0x44584356u

/* The handle as a dx_convert, or NULL when it is not one. */
dx_convert *dx_convert_from(void *handle);

/* Bayer plane (colour filter CF_*, w, h >= 2) to R,G,B triplets by interpolation CVT_*; the rule
 * is at the top of dx_convert.c. */
void dx_demosaic(const uint8_t *raw, uint8_t *rgb, uint32_t w, uint32_t h, int cfa, int type);

#endif
