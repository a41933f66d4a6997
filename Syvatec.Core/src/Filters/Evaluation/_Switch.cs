using System;
using System.Collections.Generic;

namespace Syvatec.Core.Filters.Evaluation
{
    internal class _Switch : _EvaluationBase
    {
        /// <summary>
        /// [case1, value1, case2, value2, ..., default]: the value after the first case that is
        /// true; with no true case the trailing default, or null when there is none. As in $cond,
        /// a failure gives null.
        /// </summary>
        public override object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            try
            {
                int i = 0;
                for (; i + 1 < array.Count; i += 2)
                {
                    if (array[i].Eval(viewModel, parent) is bool b && b)
                        return array[i + 1].Eval(viewModel, parent);
                }
                return i < array.Count ? array[i].Eval(viewModel, parent) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
