/*
 * A floating-point feature with its range, optional increment and unit.
 */
using System;

namespace GxIAPINET
{
    /// <summary>
    /// A floating-point feature.
    /// </summary>
    public abstract class IFloatFeature
    {
        public IFloatFeature()
        {
        }

        public abstract double GetMin();

        public abstract double GetMax();

        /// <summary>
        /// HasInc tells whether the feature has an increment for GetInc to report.
        /// </summary>
        public abstract bool HasInc();

        public abstract double GetInc();

        public abstract string GetUnit();

        public abstract double GetValue();

        public abstract void SetValue(double dValue);
    }
}
