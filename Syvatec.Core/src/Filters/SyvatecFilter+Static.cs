/*
 * Classifies a filter's stored value by its first character and compares it with the literal
 * strings "true" and "false". Clone builds a new instance from another filter's Value.
 */
using System;

namespace Syvatec.Core.Filters
{

    public partial class SyvatecFilter
    {
        #region Static

        /// <summary>
        /// Value goes through the constructor's as-string cast, so a clone of a filter holding a
        /// non-string object has a null Value.
        /// </summary>
        public static SyvatecFilter Clone(SyvatecFilter other)
        {
            return new SyvatecFilter(other.Value);
        }

        #endregion

        #region Properties

        public bool IsFilter => Value.ToString().StartsWith("{");
        public bool IsReference => Value.ToString().StartsWith("&");
        public bool IsEmpty => string.IsNullOrEmpty(Value as string);
        /// <summary>
        /// Reference is tested before filter, so "&amp;..." gives reference, "{..." gives filter,
        /// and anything else falls through to value.
        /// </summary>
        public ESyvatecFilterType Type => IsReference ? ESyvatecFilterType.reference : IsFilter ? ESyvatecFilterType.filter : ESyvatecFilterType.value;
        public bool IsTrue => Value as string == "true";
        public bool IsFalse => Value as string == "false";
        public override string ToString() => Value as string;

        #endregion

    }
}
