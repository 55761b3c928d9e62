/*
 * An enumeration feature whose entries can be listed and chosen either by name or by number.
 */
using System;
using System.Collections.Generic;

namespace GxIAPINET
{
    /// <summary>
    /// An enumeration feature.
    /// </summary>
    public abstract class IEnumFeature
    {
        public IEnumFeature()
        {
        }

        public abstract List<string> GetEnumEntryList();

        public abstract string GetValue();

        /// <summary>
        /// SetValue selects an entry by its string, SetEnumValue by its 64-bit value.
        /// </summary>
        public abstract void SetValue(string strValue);

        public abstract void SetEnumValue(long i64Value);

        public abstract GX_ENUM_ITEM_VALUE GetEnumValue();

        public abstract List<GX_ENUM_ITEM_VALUE> GetEnumItemList();
    }
}
