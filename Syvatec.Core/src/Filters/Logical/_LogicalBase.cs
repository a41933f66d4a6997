/*
 * Base node for the logical combinators. Children collect in array: reading value returns the
 * first child, and setting value appends another child. Eval returns null unless a subclass
 * overrides it.
 */
using System;
using System.Collections.Generic;


namespace Syvatec.Core.Filters.Logical
{
    internal class _LogicalBase : IBase
    {
        public virtual bool AcceptArrayValue => false;
        public IBaseType type => IBaseType.logical;
        public List<IBase> array { get; set; } = new List<IBase>();
        public IBase value
        {
            get { if (array.Count > 0) return array[0]; else return null; }
            set { array.Add(value); }
        }

        /// <summary>
        /// The node is attached as a child of the current stack top and then becomes the new top,
        /// so later nodes nest under it.
        /// </summary>
        public void Push(Stack<IBase> stack)
        {
            stack.Peek().value = this;
            stack.Push(this);
        }

        public virtual object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            return null;
        }

        /// <summary>
        /// Logical nodes have no field or operator, so those accessors throw, and IsNull always
        /// reads false.
        /// </summary>
        public IBase field { get => throw new InvalidOperationException(); set => throw new InvalidOperationException(); }
        public bool IsNull { get => false; set => throw new InvalidOperationException(); }
        public IBase _operator { get => throw new InvalidOperationException(); set => throw new InvalidOperationException(); }

        public void Set(Stack<IBase> stack)
        {
            throw new InvalidOperationException();
        }
    }
}
