using System;
using System.Collections.Generic;

namespace Syvatec.Core.Filters.Evaluation
{
    internal class _Round : _EvaluationBase
    {
        /// <summary>
        /// [value] or [value, digits]: commercial rounding (halves away from zero), e.g. 2.345 with
        /// 2 digits gives 2.35. Anything that is no number gives null.
        /// </summary>
        public override object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            var d = ToDouble(value.Eval(viewModel, parent));
            if (d == null)
                return null;
            var digits = array.Count > 1 ? Convert.ToInt32(array[1].Eval(viewModel, parent)) : 0;
            return Math.Round(d.Value, digits, MidpointRounding.AwayFromZero);
        }
    }
}
