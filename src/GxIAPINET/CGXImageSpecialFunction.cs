/*
 * Exposes two LUT helpers that call native routines directly: one computes a LUT from contrast,
 * gamma and lightness, the other reads a LUT from a file path. In both, the caller's length goes
 * in through a uint copy and is written back only after a successful status.
 */
using System;

namespace GxIAPINET
{
    internal class CGXImageSpecialFunction : IGXImageSpecialFunction
    {
        public CGXImageSpecialFunction()
        {

        }

        public override void CalculaLut(int nContrastParam, double dGamma, int nLightness, IntPtr pLut, ref int pnLutLength)
        {
            UInt32 nLength = (UInt32)pnLutLength;
            ErrorHelper.CheckDxErrorCode(DxImageProc.DxCalcCameraLutBuffer(nContrastParam, dGamma, nLightness, pLut, ref nLength), "DxCalcCameraLutBuffer");
            pnLutLength = (int)nLength;
        }

        public override void ReadLutFile(string strLutFilePath, IntPtr pLut, ref int pnLutLength)
        {
            UInt32 nLength = (UInt32)pnLutLength;
            ErrorHelper.CheckDxErrorCode(DxImageProc.DxReadLutFile(strLutFilePath, pLut, ref nLength), "DxReadLutFile");
            pnLutLength = (int)nLength;
        }

    }
}
