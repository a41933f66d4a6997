/*
 * Evaluates the child and reports whether it holds a value: false for null, for an empty object
 * array, or for a DynamicObject whose "id" key exists and is null; true otherwise.
 */
using System.Collections.Generic;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Filters.Evaluation
{
    internal class _Assigned : _EvaluationBase
    {
        public override object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            var evalObj = value.Eval(viewModel, parent);
            if (evalObj is object[])
            {
                if (((object[])evalObj).Length == 0)
                    return false;
            }
            var viewModelDynamicEval = evalObj as DynamicObject;
            if (evalObj == null ||
                (viewModelDynamicEval != null && viewModelDynamicEval.ContainsKey("id") && viewModelDynamicEval["id"] == null))
            {
                return false;
            }

            return true;
        }
    }
}
