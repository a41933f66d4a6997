using System;
using System.Collections.Generic;
using System.Linq;

namespace Syvatec.Core.Filters.Evaluation
{
    internal class _Max : _EvaluationBase
    {
        /// <summary>1 keeps the larger of two operands, -1 (in _Min) the smaller.</summary>
        protected virtual int Direction => 1;

        /// <summary>
        /// The largest operand after CastValues aligns each pair; a single operand that evaluates to an
        /// array is taken element by element. Null operands are skipped, and no operand gives null.
        /// </summary>
        public override object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            IEnumerable<object> items = array.Select(i => i.Eval(viewModel, parent)).ToList();
            if (array.Count == 1 && items.First() is object[] list)
                items = list;

            object result = null;
            foreach (var item in items)
            {
                var current = item;
                if (current == null)
                    continue;
                if (result == null)
                {
                    result = current;
                    _ComparisonBase.ComparisonPriority(ref result);
                    continue;
                }
                var candidate = result;
                CastValues(ref candidate, ref current);
                if (current is IComparable && (current as IComparable).CompareTo(candidate) * Direction > 0)
                    result = current;
            }
            return result;
        }
    }
}
