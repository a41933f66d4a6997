/*
 * Compares whether the parent field is non-null against the operand. For example, operand "false"
 * becomes bool false and matches only fields whose IsNull is true.
 */
using System;
using System.Collections.Generic;

namespace Syvatec.Core.Filters
{
    internal class _Exists : _ComparisonBase
    {
        public override object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            var left = parent.field.Eval(viewModel, parent);
            var right = value.Eval(viewModel, parent);
            object left_tmp = !parent.field.IsNull;
            var right_tmp = right;
            CastValues(ref left_tmp, ref right_tmp);
            if (left_tmp is IComparable)
                return ((left_tmp as IComparable).CompareTo(right_tmp) == 0);
            return false;
        }
    }
}
