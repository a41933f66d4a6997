using System;
using System.Collections.Generic;

namespace Syvatec.Core.Filters.Evaluation
{
    internal class _Multiply : _EvaluationBase
    {
        public override object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            // Like $divide: exactly two operands, and a result only when both are numbers.
            if (array.Count != 2)
                throw new ArgumentException();

            var left = ToDouble(array[0].Eval(viewModel, parent));
            var right = ToDouble(array[1].Eval(viewModel, parent));
            if (left != null && right != null)
                return left.Value * right.Value;
            else
                return null;
        }
    }
}
