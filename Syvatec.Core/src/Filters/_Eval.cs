/*
 * Holds one child expression in value, which the next node pushed while this one is on top of the
 * stack sets. The child is evaluated with the same view model and parent.
 */
using System;
using System.Collections.Generic;
using Syvatec.Core.Rest.Interfaces;

namespace Syvatec.Core.Filters
{
    /// <summary>
    /// Wraps one expression, unwraps an IRestSyvatecFilter result to its Value and turns any
    /// failure into null.
    /// </summary>
    internal class _Eval : IBase
    {
        public bool AcceptArrayValue { get => false; }

        /// <summary>
        /// Unlike _Cond, there is no operand list, so a second assignment to value replaces the
        /// first rather than adding to it.
        /// </summary>
        public List<IBase> array { get => throw new InvalidOperationException(); set => throw new InvalidOperationException(); }
        public IBase field { get => throw new InvalidOperationException(); set => throw new InvalidOperationException(); }
        public bool IsNull { get => false; set => throw new InvalidOperationException(); }
        public IBaseType type { get => IBaseType.element; }
        public IBase value { get; set; }
        public IBase _operator { get => throw new InvalidOperationException(); set => throw new InvalidOperationException(); }

        public object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            try
            {
                // A value never assigned throws NullReferenceException here, which the catch also
                // turns into null.
                var tmp = value.Eval(viewModel, parent);
                if (tmp is IRestSyvatecFilter)
                    tmp = (tmp as IRestSyvatecFilter).Value;
                return tmp;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void Push(Stack<IBase> stack)
        {
            stack.Peek().value = this;
            stack.Push(this);
        }

        public void Set(Stack<IBase> stack)
        {
            throw new InvalidOperationException();
        }
    }
}
