/*
 * Negates its child for a comparison and places itself in the filter tree while the tree is built
 * on a stack. Set looks at the stack top: under an operator or another not it becomes a child, and
 * otherwise it drops the top and attaches through an _Operator.
 */
using System;
using System.Collections.Generic;


namespace Syvatec.Core.Filters.Logical
{
    internal class _Not : _LogicalBase, IBase
    {
        public new IBaseType type => IBaseType.not;

        public override object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            try
            {
                // True when the child is false or the parent's field came out null, so a true
                // child with a null field still gives true.
                return !(bool)value.Eval(viewModel, parent) || (parent != null && parent.field.IsNull);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// This Set and type hide the base ones with "new"; _Not implements IBase again, so they
        /// also answer when called through IBase.
        /// </summary>
        public new void Set(Stack<IBase> stack)
        {
            switch (stack.Peek().type)
            {
                // Under an operator, this becomes that operator's operator (or joins it through
                // _Operator's setter) and goes on top.
                case IBaseType.@operator:
                    stack.Peek()._operator = this;
                    stack.Push(this);
                    break;
                // Under another not, this nests as its child.
                case IBaseType.not:
                    stack.Peek().value = this;
                    stack.Push(this);
                    break;
                default:
                    // Any other top is discarded; if an operator is now exposed, how that operator
                    // was built picks the path.
                    stack.Pop();
                    if (stack.Peek().type == IBaseType.@operator)
                    {
                        var op = stack.Peek() as _Operator;
                        if (!op.IsCreatedByField)
                        {
                            // An operator built from another operator is left behind: the stack
                            // unwinds to the nearest logical node, and a new _Operator copying the
                            // old field hangs there with this as its operator.
                            while (stack.Peek().type != IBaseType.logical)
                                stack.Pop();

                            stack.Push(new _Operator(this, stack)
                            {
                                field = op.field
                            });
                        }
                        else
                        {
                            // An operator built from a field takes this as an added operator.
                            op._operator = this;
                            stack.Push(this);
                        }
                    }
                    else
                        stack.Push(new _Operator(this, stack));
                    break;
            }
        }
    }
}
