/*
 * Evaluates a conditional whose array holds a condition, a then-branch and an else-branch. These
 * are filled in parse order as later nodes assign to value while this node sits on the stack.
 */
using System;
using System.Collections.Generic;

namespace Syvatec.Core.Filters
{
    internal class _Cond : IBase
    {
        public bool AcceptArrayValue { get => false; }
        public List<IBase> array { get; set; } = new List<IBase>();
        public IBase field { get => throw new InvalidOperationException(); set => throw new InvalidOperationException(); }
        public bool IsNull { get => false; set => throw new InvalidOperationException(); }
        public IBaseType type { get => IBaseType.element; }
        public IBase value
        {
            get => array.Count != 0 ? array[0] : null;
            set { array.Add(value); }
        }
        public IBase _operator { get => throw new InvalidOperationException(); set => throw new InvalidOperationException(); }

        public object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            // A missing else-branch is filled with a null _Value, and the list keeps it, so later
            // evaluations see three entries. Any other count throws outside the try.
            if (array.Count == 2)
                array.Add(new _Value(null));
            if (array.Count != 3)
                throw new ArgumentException();
            // A condition that is not a bool, or a branch that throws, makes the whole result
            // null.
            try
            {
                if ((bool)array[0].Eval(viewModel, parent))
                    return array[1].Eval(viewModel, parent);
                return array[2].Eval(viewModel, parent);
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
