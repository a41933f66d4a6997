using System;
using System.Collections.Generic;

namespace Syvatec.Core.Filters.Evaluation
{
    internal class _Inc : _EvaluationBase
    {
        /// <summary>
        /// Counterpart of _Dec: null counts as 0 and gives 1, non-numeric strings throw.
        /// </summary>
        public override object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            return Convert.ToInt32(value.Eval(viewModel, parent)) + 1;
        }
    }
}
