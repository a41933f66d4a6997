/*
 * Matches the parent field's text against the operand used as a culture-invariant regular
 * expression, and null on either side gives false.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Syvatec.Core.Filters
{
    internal class _Regex : _ComparisonBase
    {
        public override object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            var left = parent.field.Eval(viewModel, parent);
            var right = value.Eval(viewModel, parent);
            if (left == null || right == null)
                return false;
            // Trim strips all leading and trailing slashes, so "/^a/" becomes "^a".
            var rg = new Regex(right.ToString().Trim(new char[] { '/' }), RegexOptions.CultureInvariant);
            return rg.IsMatch(left.ToString());
        }
    }
}
