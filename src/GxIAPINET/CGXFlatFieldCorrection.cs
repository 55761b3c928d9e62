/*
 * Wraps one lazily created native flat-field-correction handle. Each public method first calls
 * __CheckHandle to create the handle if needed, then makes its native call under
 * m_objLockerInterface. ErrorHelper.CheckDxErrorCode turns any failing status into an exception.
 * Coefficient buffers, sizes and image buffers belong to the caller and are passed straight
 * through. Dispose, or the finalizer, destroys the handle, and the next call creates a fresh one.
 */
using System;

namespace GxIAPINET
{
    internal partial class CGXFlatFieldCorrection : IGXFlatFieldCorrection, IDisposable
    {
        /// <summary>
        /// m_objLockerHandle guards only the lazy creation of the native handle. m_objLockerInterface
        /// makes native calls on that handle one at a time.
        /// </summary>
        private object                  m_objLockerHandle = new object();
        private object                  m_objLockerInterface = new object();

        /// <summary>
        /// Zero means no native object exists yet; __CheckHandle fills it on first use and Dispose
        /// sets it back to zero.
        /// </summary>
        private IntPtr                  m_hFlatFieldCorrection = IntPtr.Zero;

        public CGXFlatFieldCorrection()
        {

        }

        /// <summary>
        /// The finalizer runs the same Dispose, so the native handle is released even when the
        /// owner never disposes explicitly.
        /// </summary>
        ~CGXFlatFieldCorrection()
        {
            Dispose();
        }

        public override void SetFrameCount(ushort nFFCFrameCount)
        {
            // Creating the handle happens before m_objLockerInterface is taken, so a creation
            // failure throws without entering the call lock.
            __CheckHandle();

            lock (m_objLockerInterface)
            {
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxFFCSetFrameCount(m_hFlatFieldCorrection, nFFCFrameCount), "DxFFCSetFrameCount");
            }
        }

        public override int GetCoefficientsSize(ref GX_FLAT_FIELD_CORRECTION_PARAMETER pstFFCParam)
        {
            __CheckHandle();

            // The native call writes the size through the ref argument; on a failing status the
            // check throws, so this 0 is never returned as a result.
            int nFFCCoefficientsSize = 0;
            lock (m_objLockerInterface)
            {
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxFFCGetCoefficientsSize(m_hFlatFieldCorrection, ref pstFFCParam, ref nFFCCoefficientsSize), "DxFFCGetCoefficientsSize");
            }
            return nFFCCoefficientsSize;
        }

        public override void Calculate(ref GX_FLAT_FIELD_CORRECTION_PARAMETER pstFFCParam, IntPtr pFFCCoefficients, ref int pnFFCCoefficientsSize)
        {
            __CheckHandle();

            lock (m_objLockerInterface)
            {
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxFFCCalculate(m_hFlatFieldCorrection, ref pstFFCParam, pFFCCoefficients, ref pnFFCCoefficientsSize), "DxFFCCalculate");
            }
        }
        /// <summary>
        /// The native routine here takes no handle, yet __CheckHandle still creates one; the
        /// coefficient size is passed by ref so the native side can update it.
        /// </summary>
        public override void FlatFieldCorrection(IntPtr pSrcBuffer, IntPtr pDstBuffer, GX_ACTUAL_BITS nActualBits, UInt32 ui64SrcWidth, UInt32 ui64SrcHeight,IntPtr pFFCCoefficients, ref int pnFFCCoefficientsSize)
        {
            __CheckHandle();

            lock (m_objLockerInterface)
            {
                ErrorHelper.CheckDxErrorCode(DxImageProc.DxFlatFieldCorrection(pSrcBuffer, pDstBuffer, nActualBits, ui64SrcWidth, ui64SrcHeight, pFFCCoefficients, ref pnFFCCoefficientsSize), "DxFlatFieldCorrection");
            }
        }

        /// <summary>
        /// Destroys the native handle once; a later call creates a new one.
        /// </summary>
        public void Dispose()
        {
            lock (m_objLockerHandle)
            {
                if (IntPtr.Zero != m_hFlatFieldCorrection)
                {
                    DxImageProc.DxFFCDestroy(m_hFlatFieldCorrection);
                    m_hFlatFieldCorrection = IntPtr.Zero;
                }
            }
            // After an explicit Dispose the finalizer is no longer needed, so the GC does not run
            // Dispose a second time.
            GC.SuppressFinalize(this);
        }

        private void __CheckHandle()
        {
            // Holding m_objLockerHandle during the zero test and the create keeps two threads from
            // each creating a handle and losing one.
            lock (m_objLockerHandle)
            {
                if (IntPtr.Zero == m_hFlatFieldCorrection)
                {
                    ErrorHelper.CheckDxErrorCode(DxImageProc.DxFFCCreate(ref m_hFlatFieldCorrection), "DxFFCCreate");
                }
            }
        }
    }
}
