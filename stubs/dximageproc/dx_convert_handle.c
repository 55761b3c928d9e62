/*
 * Stand-in for the image-processing library: the format converter's handle and settings.
 * A handle is a heap dx_convert; it starts with no output format, neighbour interpolation,
 * valid bits 0..7, alpha 255 and a Y step of 1.
 */
#include <stdlib.h>
#include "dx_stub.h"

dx_convert *dx_convert_from(void *handle)
{
    dx_convert *c = handle;
    return (c && c->magic == DX_CONVERT_MAGIC) ? c : NULL;
}

DX_API int DxImageFormatConvertCreate(void **handle)
{
    if (!handle)
        return DX_PARAMETER_INVALID;
    dx_convert *c = calloc(1, sizeof *c);
    if (!c)
        return DX_NOT_ENOUGH_SYSTEM_MEMORY;
    c->magic = DX_CONVERT_MAGIC;
    c->out_format = PF_UNDEFINED;
    c->interpolation = CVT_NEIGHBOUR;
    c->alpha = 255;
    c->y_step = 1.0;
    *handle = c;
    return DX_OK;
}

DX_API int DxImageFormatConvertDestroy(void *handle)
{
    dx_convert *c = dx_convert_from(handle);
    if (!c)
        return DX_PARAMETER_INVALID;
    c->magic = 0;
    free(c);
    return DX_OK;
}

DX_API int DxImageFormatConvertSetOutputPixelFormat(void *handle, int32_t format)
{
    dx_convert *c = dx_convert_from(handle);
    if (!c)
        return DX_PARAMETER_INVALID;
    switch (format) {
    case PF_MONO8: case PF_BAYER_GR8: case PF_BAYER_RG8: case PF_BAYER_GB8: case PF_BAYER_BG8:
    case PF_RGB8: case PF_BGR8: case PF_RGBA8: case PF_BGRA8:
        c->out_format = format;
        return DX_OK;
    default:
        return DX_STATUS_NOT_SUPPORTED;
    }
}

DX_API int DxImageFormatConvertGetOutputPixelFormat(void *handle, int32_t *format)
{
    dx_convert *c = dx_convert_from(handle);
    if (!c || !format)
        return DX_PARAMETER_INVALID;
    *format = c->out_format;
    return DX_OK;
}

DX_API int DxImageFormatConvertSetInterpolationType(void *handle, int32_t type)
{
    dx_convert *c = dx_convert_from(handle);
    if (!c)
        return DX_PARAMETER_INVALID;
    if (type != CVT_NEIGHBOUR && type != CVT_BILINEAR)
        return DX_PARAMETER_OUT_OF_BOUND;
    c->interpolation = type;
    return DX_OK;
}

DX_API int DxImageFormatConvertSetAlphaValue(void *handle, uint8_t alpha)
{
    dx_convert *c = dx_convert_from(handle);
    if (!c)
        return DX_PARAMETER_INVALID;
    c->alpha = alpha;
    return DX_OK;
}

DX_API int DxImageFormatConvertSetValidBits(void *handle, int32_t valid_bits)
{
    dx_convert *c = dx_convert_from(handle);
    if (!c)
        return DX_PARAMETER_INVALID;
    if (valid_bits < 0 || valid_bits > 8)
        return DX_PARAMETER_OUT_OF_BOUND;
    c->valid_bits = valid_bits;
    return DX_OK;
}

DX_API int DxImageFormatConvertSet3DCalibParam(void *handle, const void *param, int32_t size)
{
    dx_convert *c = dx_convert_from(handle);
    if (!c || !param || size < 0)
        return DX_PARAMETER_INVALID;
    c->calib = param;
    c->calib_size = size;
    return DX_OK;
}

DX_API int DxImageFormatConvertSetYStep(void *handle, double y_step)
{
    dx_convert *c = dx_convert_from(handle);
    if (!c)
        return DX_PARAMETER_INVALID;
    if (!(y_step > 0))
        return DX_PARAMETER_OUT_OF_BOUND;
    c->y_step = y_step;
    return DX_OK;
}
