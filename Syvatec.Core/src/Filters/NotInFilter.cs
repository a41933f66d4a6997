/*
 * Tests that the parent field's value equals none of the operands, casting each pair with
 * CastValues. Unlike InFilter, it has no /pattern/ regex form.
 */
using System;
using System.Collections.Generic;

namespace Syvatec.Core.Filters
{
    internal class NotInFilter : _ComparisonBase
    {
        public override bool AcceptArrayValue { get => true; }

        public override object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            var left = parent.field.Eval(viewModel, parent);
            // A null field is never in the set, so the test passes.
            if (left == null)
                return true;

            if (array == null)
            {
                var tmp = left;
                var right = value.Eval(viewModel, parent);
                CastValues(ref tmp, ref right);
                if (tmp is IComparable && (tmp as IComparable).CompareTo(right) == 0)
                    return false;
            }
            else
            {
                // Any one equal entry makes the result false, and only a loop that finishes
                // without a match gives true.
                foreach (var item in array)
                {
                    var tmp = left;
                    var right = item.Eval(viewModel, parent);
                    CastValues(ref tmp, ref right);
                    if (tmp is IComparable && (tmp as IComparable).CompareTo(right) == 0)
                        return false;
                }
            }
            return true;
        }
    }
}
