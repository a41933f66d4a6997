using System;
using System.Collections.Generic;

namespace Syvatec.Core.Filters.Evaluation
{
    /// <summary>
    /// Base of the calculation nodes ($add, $round, ...): like $cond it attaches as the value of
    /// the node on top of the stack and then collects its own operands in array, one per JSON
    /// value or nested expression.
    /// </summary>
    internal abstract class _EvaluationBase : IBase
    {
        public abstract object Eval(IDictionary<string, object> viewModel, IBase parent = null);

        public bool AcceptArrayValue { get => false; }
        public List<IBase> array { get; set; } = new List<IBase>();
        public IBase field { get => throw new InvalidOperationException(); set => throw new InvalidOperationException(); }
        public bool IsNull { get => false; set => throw new InvalidOperationException(); }
        public IBaseType type { get => IBaseType.element; }
        /// <summary>
        /// Assigning appends an operand; reading gives the first one or null.
        /// </summary>
        public IBase value
        {
            get => array.Count != 0 ? array[0] : null;
            set { array.Add(value); }
        }
        public IBase _operator { get => throw new InvalidOperationException(); set => throw new InvalidOperationException(); }

        public void Push(Stack<IBase> stack)
        {
            stack.Peek().value = this;
            stack.Push(this);
        }

        public void Set(Stack<IBase> stack)
        {
            throw new InvalidOperationException();
        }

        protected static void CastValues(ref object left, ref object right)
        {
            _ComparisonBase.CastValues(ref left, ref right);
        }

        /// <summary>
        /// The operand as a double, or null when it is no number.
        /// </summary>
        protected static double? ToDouble(object value)
        {
            _ComparisonBase.ComparisonPriority(ref value);
            return value is double d ? d : (double?)null;
        }
    }
}
