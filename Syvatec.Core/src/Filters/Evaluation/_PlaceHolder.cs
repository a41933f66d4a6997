using System.Collections.Generic;

namespace Syvatec.Core.Filters.Evaluation
{
    internal class _PlaceHolder : _EvaluationBase
    {
        /// <summary>
        /// [value, placeholder]: the value while it is set (not null and not empty text), else the
        /// placeholder, e.g. ["&amp;customer.name", "-"] shows "-" until a customer is chosen.
        /// </summary>
        public override object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            var result = value?.Eval(viewModel, parent);
            if ((result == null || (result is string && (string)result == string.Empty)) && array.Count > 1)
                return array[1].Eval(viewModel, parent);
            return result;
        }
    }
}
