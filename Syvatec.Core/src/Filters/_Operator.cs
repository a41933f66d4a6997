/*
 * Comparison node that pairs a field with one or more operators. The constructor attaches it to
 * the current stack top: a field base becomes its field and sets IsCreatedByField, while any other
 * base becomes its operator and is pushed. Assigning _operator a second time wraps the first
 * operator in an _And, and every later one is added to that _And, so all of them must hold.
 */
using Syvatec.Core.Filters.Logical;
using System.Collections.Generic;
using System;

namespace Syvatec.Core.Filters
{
    internal class _Operator : IBase
    {
        public bool AcceptArrayValue => false;

        public bool IsCreatedByField { get; set; }
        public List<IBase> array { get; set; } = new List<IBase>();

        public IBaseType type => IBaseType.@operator;
        public IBase field { get; set; }
        public bool IsNull { get; set; }
        public IBase value
        {
            get { if (array.Count > 0) return array[0]; else return null; }
            set { array.Add(value); }
        }

        public _Operator(IBase _base, Stack<IBase> stack)
        {
            stack.Peek().value = this;

            if (_base.type == IBaseType.field)
            {
                IsCreatedByField = true;
                field = _base;
            }
            else
            {
                _operator = _base;
                stack.Push(_base);
            }
        }

        private IBase __operator;
        private _And _array_operator;

        public IBase _operator
        {
            get { return __operator; }
            set
            {
                // Assigning A and then B leaves _operator as And(A, B), and a third operator C
                // gives And(A, B, C).
                if (__operator != null && _array_operator == null)
                    __operator = _array_operator = new _And() { value = __operator };
                if (_array_operator != null)
                    _array_operator.value = value;
                else
                    __operator = value;
            }
        }

        public object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            // With no operator, Eval defaults to an EqualFilter that shares this node's children,
            // and the default is kept for later calls.
            if (_operator == null) _operator = new EqualFilter() { array = array };
            // The operator gets this node as parent, which gives it access to field and IsNull.
            return _operator.Eval(viewModel, this);
        }

        public void Push(Stack<IBase> stack)
        {
            throw new InvalidOperationException();
        }

        public void Set(Stack<IBase> stack)
        {
            throw new InvalidOperationException();
        }
    }
}
