/*
 * Element node used while the filter tree is built. It holds child nodes but cannot be evaluated
 * itself, and its field, operator and IsNull accessors throw.
 */
using System.Collections.Generic;
using System;

namespace Syvatec.Core.Filters
{
    internal class _ArrayValue : IBase
    {
        public IBase field { get => throw new InvalidOperationException(); set => throw new InvalidOperationException(); }
        public IBaseType type => IBaseType.element;
        public IBase value
        {
            get { if (array.Count > 0) return array[0]; else return null; }
            set { array.Add(value); }
        }

        public List<IBase> array { get; set; } = new List<IBase>();
        

        public IBase _operator { get => throw new InvalidOperationException(); set => throw new InvalidOperationException(); }
        public bool AcceptArrayValue => false;
        public bool IsNull { get => throw new InvalidOperationException(); set => throw new InvalidOperationException(); }

        public object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Wraps the element in a new _Operator, which attaches to the stack top with the element
        /// as its operator and pushes the element; the operator then goes on top.
        /// </summary>
        public void Push(Stack<IBase> stack)
        {
            stack.Push(new _Operator(this, stack));
        }

        public void Set(Stack<IBase> stack)
        {
            // Fills an empty field slot on the top node; if the top already has a field, the top
            // is popped and a new _Operator for this element attaches to the node beneath.
            if (stack.Peek().field == null)
            {
                stack.Peek().field = this;
            }
            else
            {
                stack.Pop();
                stack.Push(new _Operator(this, stack));
            }
        }
    }
}
