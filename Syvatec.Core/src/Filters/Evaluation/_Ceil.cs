/*
 * Evaluates the single child and rounds a double result up to the next whole number, e.g. 2.1
 * gives 3; any other result gives null.
 */
using System;
using System.Collections.Generic;

namespace Syvatec.Core.Filters.Evaluation
{
    internal class _Ceil : _EvaluationBase
    {
        public override object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            var evalObj = value.Eval(viewModel, parent);
            if (evalObj is double)
                return Math.Ceiling((evalObj as double?).Value);
            else
                return null;
        }
    }
}
