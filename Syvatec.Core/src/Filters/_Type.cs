/*
 * Tests whether the operand names the field's runtime type in lower case, also accepting the type
 * ComparisonPriority converts it to. A null field matches only a null operand.
 */
using System;
using System.Collections.Generic;

namespace Syvatec.Core.Filters
{
    internal class _Type : _ComparisonBase
    {
        public override object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            var left = parent.field.Eval(viewModel, parent);
            var right = value.Eval(viewModel, parent);
            if (left == null)
                return left == right;

            var left_tmp = left;
            ComparisonPriority(ref left_tmp);
            object left_tmp2 = left.GetType().Name.ToLower();
            var right_tmp2 = right;
            CastValues(ref left_tmp2, ref right_tmp2);
            if (!(left_tmp2 is String))
                return false;
            var result = (left_tmp2 as String).CompareTo(right_tmp2 as String) == 0;
            // For Int32 42 the check also accepts "double", and for the string "42" both "string"
            // and "double" match.
            if (left_tmp.GetType().Name != left.GetType().Name)
            {
                left_tmp2 = left_tmp.GetType().Name.ToLower();
                right_tmp2 = right;
                CastValues(ref left_tmp2, ref right_tmp2);

                result |= (left_tmp2 as String).CompareTo(right_tmp2 as string) == 0;
            }
            return result;
        }
    }
}
