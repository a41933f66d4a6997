/*
 * Tests whether the parent field's value matches any operand. Operands written as /pattern/
 * strings are regex-matched against the field's text, and all others are cast with CastValues and
 * compared for equality. A null field never matches, and the first hit ends the search.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Syvatec.Core.Filters
{
    internal class InFilter : _ComparisonBase
    {
        public override bool AcceptArrayValue { get => true; }

        public override object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            var left = parent.field.Eval(viewModel, parent);
            if (left == null)
                return false;

            if (array == null)
            {
                var tmp = left;
                var right = value.Eval(viewModel, parent);
                // A string like "/^ab/" has every leading and trailing slash trimmed, giving the
                // pattern "^ab", which matches "abc".
                if (right is string && right.ToString().StartsWith("/") && right.ToString().EndsWith("/"))
                {
                    System.Text.RegularExpressions.Regex rg = new Regex(right.ToString().Trim(new char[] { '/' }), RegexOptions.CultureInvariant);
                    if (rg.IsMatch(tmp.ToString()))
                        return true;
                }
                else
                {
                    CastValues(ref tmp, ref right);
                    if (tmp is IComparable && (tmp as IComparable).CompareTo(right) == 0)
                        return true;
                }
            }
            else
            {
                // Each entry of array is tried in order, and tmp restarts from left each time
                // because CastValues rewrites its arguments by reference.
                foreach (var item in array)
                {
                    var tmp = left;
                    var right = item.Eval(viewModel, parent);
                    if (right is string && right.ToString().StartsWith("/") && right.ToString().EndsWith("/"))
                    {
                        System.Text.RegularExpressions.Regex rg = new Regex(right.ToString().Trim(new char[] { '/' }), RegexOptions.CultureInvariant);
                        if (rg.IsMatch(tmp.ToString()))
                            return true;
                    }
                    else
                    {
                        CastValues(ref tmp, ref right);
                        if (tmp is IComparable && (tmp as IComparable).CompareTo(right) == 0)
                            return true;
                    }
                }
            }
            // No operand matched, so the value is not in the set.
            return false;
        }
    }
}
