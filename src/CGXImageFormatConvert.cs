/*
 * Holds the settings of an image format conversion (target pixel format, Bayer interpolation,
 * alpha, valid bits, 3D calibration buffer and Y step) next to an unmanaged converter handle, and
 * exposes getters for them. The interpolation and alpha getters first call __CheckHandle; the
 * others read their fields directly.
 */
using System;
using GxIAPINET;

partial class CGXImageFormatConvert : IGXImageFormatConvert, IDisposable
{
    ulong m_nAlphaValue;      
    GX_PIXEL_FORMAT_ENTRY m_emImgPixelFormatDes;
    GX_BAYER_CONVERT_TYPE_LIST m_emBayerConvertType;

    unsafe DX_IMAGE_FORMAT_CONVERT_HANDLE_* m_hImgFormatConvert;
    Object m_objLockerHandle;

    Object m_objLockerIntface;

    GX_VALID_BIT_LIST m_emValidBit;

    unsafe void* m_pCalibParamBuffer;
    double m_dY;

    unsafe public CGXImageFormatConvert()
    {
        // Defaults: alpha 255, neighbour interpolation, valid bits 0–7, no handle and no
        // calibration buffer.
        m_nAlphaValue = 255;
        m_emImgPixelFormatDes = GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_UNDEFINED;
        m_emBayerConvertType = GX_BAYER_CONVERT_TYPE_LIST.GX_RAW2RGB_NEIGHBOUR;
        m_hImgFormatConvert = null;
        m_objLockerHandle = new Object();
        m_objLockerIntface = new Object();
        m_emValidBit = GX_VALID_BIT_LIST.GX_BIT_0_7;
        m_pCalibParamBuffer = null;
        m_dY = 0.0;
    }

    private void __Destruct()
    {
        __Dispose();
    }

    public override GX_BAYER_CONVERT_TYPE_LIST GetInterpolationType()
    {
        __CheckHandle();
        return m_emBayerConvertType;
    }

    public override UInt64 GetAlphaValue()
    {
        __CheckHandle();
        return m_nAlphaValue;
    }

    unsafe public override IntPtr Get3DCalibParam()
    {
        // Only the pointer is wrapped, so a null buffer comes back as IntPtr.Zero.
        IntPtr ptr = new IntPtr(m_pCalibParamBuffer);
        return ptr;
    }

    public override double GetYStep()
    {
        return m_dY;
    }

    public override GX_VALID_BIT_LIST GetValidBits()
    {
        return m_emValidBit;
    }

    /// <summary>
    /// Both branches end in __Dispose, since __Destruct only calls it.
    /// </summary>
    virtual protected void Dispose(Boolean Disposing)
    {
        if (Disposing)
        {
            this.__Destruct();
        }
        else
        {
            this.__Dispose();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        // Cleanup has already run, so finalization is skipped for this object.
        GC.SuppressFinalize(this);
    }

}
