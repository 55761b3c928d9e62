using System;

namespace GxIAPINET
{
    /// <summary>
    /// A command feature.
    /// </summary>
    public abstract class ICommandFeature
    {
        public ICommandFeature()
        {
        }

        public abstract void Execute();
    }
}
