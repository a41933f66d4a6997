/*
 * Folds the evaluated children left to right into one value: doubles add, strings concatenate, and
 * a DateTime gains the time of day of each later operand. An empty child list yields null.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Syvatec.Core.Filters.Evaluation
{
    internal class _Add : _EvaluationBase
    {
        public override object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            var evalObj = array.FirstOrDefault()?.Eval(viewModel, parent);
            foreach (IBase item in array.Skip(1))
            {
                var temp = item.Eval(viewModel, parent);
                // Both operands go through CastValues by reference before the running value's type
                // picks a branch.
                CastValues(ref evalObj, ref temp);
                if (evalObj is double)
                {
                    evalObj = (double)evalObj + (double)temp;
                }
                else if (evalObj is DateTime date)
                {
                    evalObj = date.Add(((DateTime)temp).TimeOfDay);
                }
                else if (evalObj is string)
                {
                    evalObj = (string)evalObj + (string)temp;
                }
            }
            return evalObj;
        }
    }
}
