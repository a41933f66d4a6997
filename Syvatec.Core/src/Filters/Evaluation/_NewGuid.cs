using System;
using System.Collections.Generic;

namespace Syvatec.Core.Filters.Evaluation
{
    internal class _NewGuid : _EvaluationBase
    {
        /// <summary>
        /// A new identifier on every evaluation; operands are ignored.
        /// </summary>
        public override object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            return Guid.NewGuid().ToString();
        }
    }
}
