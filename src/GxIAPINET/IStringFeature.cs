/*
 * Abstract string feature with a readable, writable value and a maximum length; enforcing that
 * length is left to the derived class.
 */
using System;

namespace GxIAPINET
{
    /// <summary>
    /// A string feature.
    /// </summary>
    public abstract class IStringFeature
    {
        public IStringFeature()
        {
        }

        public abstract String GetValue();

        public abstract void SetValue(String strValue);

        public abstract Int64 GetStringMaxLength();
    }
}
