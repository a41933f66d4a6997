/*
 * Tests whether the parent field's value is greater than or equal to the operand, after CastValues
 * brings both to a common type.
 */
using System;
using System.Collections.Generic;

namespace Syvatec.Core.Filters
{
    internal class GreaterThanOrEqualFilter : _ComparisonBase
    {
        public override object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            var left = parent.field.Eval(viewModel, parent);
            var right = value.Eval(viewModel, parent);
            // Either null gives false, while a value that is not IComparable after casting gives
            // null, not false.
            if (left == null || right == null)
                return false;
            var left_tmp = left;
            var right_tmp = right;
            CastValues(ref left_tmp, ref right_tmp);
            if (left_tmp is IComparable)
                return (left_tmp as IComparable).CompareTo(right_tmp) >= 0;
            return null;
        }
    }
}
