/*
 * Divides the first of exactly two children by the second after CastValues aligns them; only a
 * double left side yields a quotient, anything else yields null.
 */
using System;
using System.Collections.Generic;


namespace Syvatec.Core.Filters.Evaluation
{
    internal class _Divide : _EvaluationBase
    {
        public override object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            if (array.Count != 2)
                throw new ArgumentException();

            var left = array[0].Eval(viewModel, parent);
            var right = array[1].Eval(viewModel, parent);
            CastValues(ref left, ref right);

            if (left is double)
            {
                // Double division does not throw on zero: 1 / 0 gives positive infinity.
                return (double)left / (double)right;
            }
            else
                return null;
        }
    }
}
