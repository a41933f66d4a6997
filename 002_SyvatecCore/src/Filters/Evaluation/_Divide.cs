using System;
using System.Collections.Generic;


namespace Syvatec.Core.Filters.Evaluation
{
    internal class _Divide : _EvaluationBase
    {
        public override object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            // Needs exactly two operands. They are aligned by CastValues, and only a double left
            // side is divided. Dividing a double by zero gives infinity or NaN rather than
            // throwing.
            if (array.Count != 2)
                throw new ArgumentException();

            var leftTest = array[0].Eval(viewModel, parent);
            var rightTest = array[1].Eval(viewModel, parent);
            CastValues(ref leftTest, ref rightTest);

            if (leftTest is double)
            {
                return (double)leftTest / (double)rightTest;
            }
            else
                return null;
        }
    }
}
