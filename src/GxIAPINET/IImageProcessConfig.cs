/*
 * Abstract settings holder for image processing in which every Set or Enable member has a matching
 * Get or Is member, so a caller can read back exactly what it configured: valid bits,
 * defective-pixel correction, sharpen, contrast, gamma, lightness, denoise, saturation, colour
 * correction, Bayer conversion type, flip and acceleration. Nothing here stores or checks a value,
 * so ranges and defaults belong to the derived class.
 */
using System;

namespace GxIAPINET
{
    /// <summary>
    /// Settings of ImageProcess and ImageImprovment.
    /// </summary>
    public abstract class IImageProcessConfig
    {
        public IImageProcessConfig()
        {
        }

        public abstract void SetValidBit(GX_VALID_BIT_LIST emValidBits);

        public abstract void EnableDefectivePixelCorrect(bool bEnable);

        public abstract void EnableSharpen(bool bEnable);

        public abstract void SetSharpenParam(double dParam);

        public abstract void SetContrastParam(int nParam);

        public abstract void SetGammaParam(double dParam);

        public abstract void SetLightnessParam(int nParam);

        public abstract void EnableDenoise(bool bEnable);

        public abstract void EnableColorCorrection(bool bEnable);

        public abstract bool IsColorCorrection();

        public abstract void SetSaturationParam(int nParam);

        public abstract void SetConvertType(GX_BAYER_CONVERT_TYPE_LIST emConvertType);

        public abstract void EnableConvertFlip(bool bFlip);

        public abstract void EnableAccelerate(bool bAccelerate);

        public abstract GX_VALID_BIT_LIST GetValidBit();

        public abstract bool IsDefectivePixelCorrect();

        public abstract bool IsSharpen();

        public abstract bool IsAccelerate();

        public abstract double GetSharpenParam();

        public abstract int GetContrastParam();

        public abstract double GetGammaParam();

        public abstract int GetLightnessParam();

        public abstract bool IsDenoise();

        public abstract int GetSaturationParam();

        public abstract GX_BAYER_CONVERT_TYPE_LIST GetConvertType();

        public abstract bool IsConvertFlip();

        /// <summary>
        /// Reset and Destory are the only members with no matching getter, and which settings Reset
        /// restores is not fixed here.
        /// </summary>
        public abstract void Reset();

        public abstract void Destory();

        public abstract bool IsUserSetCCParam();

        /// <summary>
        /// The user colour-transform factors have their own switch, read back by IsUserSetCCParam,
        /// apart from EnableColorCorrection.
        /// </summary>
        public abstract void EnableUserSetCCParam(bool bIsUserMode);

        public abstract void SetUserCCParam(COLOR_TRANSFORM_FACTOR stColorTransformFactor);

        public abstract COLOR_TRANSFORM_FACTOR GetUserCCParam();
    }
}
