using System;

namespace GxIAPINET
{
    /// <summary>
    /// A register feature: a block of bytes.
    /// </summary>
    public abstract class IRegisterFeature
    {
        public IRegisterFeature()
        {
        }

        public abstract Int64 GetLength();

        public abstract void GetBuffer(byte[] ptrBuffer);

        public abstract void SetBuffer(byte[] ptrBuffer);
    }
}
