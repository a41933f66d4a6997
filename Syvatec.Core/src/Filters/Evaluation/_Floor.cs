using System;
using System.Collections.Generic;

namespace Syvatec.Core.Filters.Evaluation
{
    internal class _Floor : _EvaluationBase
    {
        public override object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            // A number is rounded down; anything that is no number gives null.
            var d = ToDouble(value.Eval(viewModel, parent));
            if (d != null)
                return Math.Floor(d.Value);
            else
                return null;
        }
    }
}
