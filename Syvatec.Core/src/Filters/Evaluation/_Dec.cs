/*
 * Converts the child's result with Convert.ToInt32, which rounds half to even, and subtracts one:
 * 2.5 gives 1.
 */
using System.Collections.Generic;
using System;

namespace Syvatec.Core.Filters.Evaluation
{
    internal class _Dec : _EvaluationBase
    {
        public override object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            return Convert.ToInt32(value.Eval(viewModel, parent)) - 1;
        }
    }
}
