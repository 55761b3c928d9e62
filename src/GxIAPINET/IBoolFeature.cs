/*
 * Reads and writes one boolean feature of a node map, as returned by
 * IGXFeatureControl.GetBoolFeature.
 */
using System;

namespace GxIAPINET
{
    /// <summary>
    /// A boolean feature.
    /// </summary>
    public abstract class IBoolFeature
    {
        public IBoolFeature()
        {
        }

        public abstract bool GetValue();

        public abstract void SetValue(bool bValue);
    }
}
