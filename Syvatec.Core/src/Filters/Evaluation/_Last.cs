using System.Collections.Generic;
using System.Linq;

namespace Syvatec.Core.Filters.Evaluation
{
    internal class _Last : _EvaluationBase
    {
        /// <summary>
        /// The last element of the array the operand evaluates to; an empty array or a value that is
        /// no array gives null.
        /// </summary>
        public override object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            return (value.Eval(viewModel, parent) as object[])?.LastOrDefault();
        }
    }
}
