/*
 * Evaluates the single child and returns its absolute value when the result is a double; any other
 * result, including null, yields null.
 */
using System;
using System.Collections.Generic;

namespace Syvatec.Core.Filters.Evaluation
{
    internal class _Abs : _EvaluationBase
    {
        public override object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            var evalObj = value.Eval(viewModel, parent);
            if (evalObj is double)
                return Math.Abs((evalObj as double?).Value);
            else
                return null;
        }
    }
}
