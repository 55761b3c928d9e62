/*
 * The same table calculation and file reading as IGXImageProcess, with IDisposable added.
 */
using System;

namespace GxIAPINET
{
    public abstract class IGXImageSpecialFunction : IDisposable
    {
        public IGXImageSpecialFunction()
        {
        }

        public abstract void CalculaLut(int nContrastParam, double dGamma, int nLightness, IntPtr pLut, ref int pnLutLength);

        public abstract void ReadLutFile(String strLutFilePath, IntPtr pLut, ref int pnLutLength);

        private void ReleaseResources()
        {

        }

        /// <summary>
        /// A call with disposing true runs ReleaseResources; a call with false skips it. Derived
        /// classes can override this method to release their own state.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseResources();
            }
        }

        /// <summary>
        /// After Dispose(true), finalization is suppressed, so the garbage collector will not call
        /// a finalizer for this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
