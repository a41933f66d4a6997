/*
 * Tests equality: either the evaluated parent field against one operand, or, when the operand is
 * an array value, every later array element against the first element. CastValues converts both
 * sides before each comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Syvatec.Core.Filters
{
    internal class EqualFilter : _ComparisonBase
    {
        public override bool AcceptArrayValue { get => true; }

        public override object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            // Array form, for example [1, "1", 1.0]: every element becomes the double 1.0, so the
            // result is true. A single-element array skips the loop and yields true.
            if (value is _ArrayValue)
            {
                var first = (value as _ArrayValue).array[0].Eval(viewModel, parent);
                var result = true;
                foreach (var item in (value as _ArrayValue).array.Skip(1))
                {
                    var after = item.Eval(viewModel, parent);
                    if ((first == null) != (after == null))
                        return false;
                    CastValues(ref first, ref after);
                    if (first is IComparable)
                        result &= (first as IComparable).CompareTo(after) == 0;
                    if (!result)
                        return false;
                }
                return result;
            }

            var left = parent.field.Eval(viewModel, parent);
            var right = value.Eval(viewModel, parent);
            // Two nulls are equal, and exactly one null is unequal.
            if (left == null || right == null)
                return left == right;

            var left_tmp = left;
            var right_tmp = right;
            CastValues(ref left_tmp, ref right_tmp);
            if (left_tmp is IComparable)
                return (left_tmp as IComparable).CompareTo(right_tmp) == 0;
            return null;
        }
    }
}
