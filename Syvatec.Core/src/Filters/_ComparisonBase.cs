/*
 * Provides the shared base for comparison nodes in a filter expression tree. Operands collect in
 * array, the field under test comes from the parent node, and Push and Set place the node on a
 * parse stack. ComparisonPriority ranks a value and may rewrite it in place, and CastValues uses
 * both ranks to bring two values to a common type so each subclass can compare them with
 * IComparable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Syvatec.Core.Kernel;

namespace Syvatec.Core.Filters
{
    internal abstract class _ComparisonBase : IBase
    {
        public abstract object Eval(IDictionary<string, object> viewModel, IBase parent = null);

        /// <summary>
        /// Holds the operands: value reads the first, and each assignment to value appends another,
        /// which is how array-accepting filters gather several.
        /// </summary>
        public List<IBase> array { get; set; } = new List<IBase>();
        public IBase value
        {
            get => array.Count != 0 ? array[0] : null;
            set { array.Add(value); }
        }
        /// <summary>
        /// Comparisons keep no field of their own, so subclasses read the left side from
        /// parent.field in Eval.
        /// </summary>
        public IBase field { get => throw new InvalidOperationException(); set => throw new InvalidOperationException(); }
        public bool IsNull { get => throw new InvalidOperationException(); set => throw new InvalidOperationException(); }
        public IBaseType type { get => IBaseType.comparison; }
        public IBase _operator { get => throw new InvalidOperationException(); set => throw new InvalidOperationException(); }
        public virtual bool AcceptArrayValue { get => false; }

        /// <summary>
        /// Pushes a new _Operator node wrapping this comparison, not the comparison itself.
        /// </summary>
        public void Push(Stack<IBase> stack)
        {
            stack.Push(new _Operator(this, stack)); ;
        }
        /// <summary>
        /// An operator on top takes this as its _operator, and a not takes it as its value. In both
        /// cases the comparison is then pushed.
        /// </summary>
        public void Set(Stack<IBase> stack)
        {
            switch (stack.Peek().type)
            {
                case IBaseType.@operator:
                    stack.Peek()._operator = this;
                    stack.Push(this);
                    break;
                case IBaseType.not:
                    stack.Peek().value = this;
                    stack.Push(this);
                    break;
                default:
                    // Otherwise the top is discarded. An operator beneath that was not created by
                    // a field is unwound to the nearest logical node and replaced by a new
                    // _Operator reusing its field, while a field-created one adopts this
                    // comparison.
                    stack.Pop();
                    if (stack.Peek().type == IBaseType.@operator)
                    {
                        var operato = stack.Peek() as _Operator;
                        if (operato.IsCreatedByField == false)
                        {
                            while (stack.Peek().type != IBaseType.logical)
                                stack.Pop();
                            stack.Push(new _Operator(this, stack) { field = operato.field });
                        }
                        else
                        {
                            operato._operator = this;
                            stack.Push(this);
                        }
                    }
                    else
                        stack.Push(new _Operator(this, stack));
                    break;
            }
        }

        /// <summary>
        /// Ranks: null 0; Int32, Int64, Decimal and Double 1, with the first three converted to
        /// double; an unparseable string 2; a Guid or a numeric or Guid string 3; a Boolean or bool
        /// string 4; a DateTime or date string 5; anything else 10. Parseable strings are replaced
        /// by the parsed value, and double parsing comes first, so "1" becomes a double.
        /// </summary>
        public static int ComparisonPriority(ref object field)
        {
            if (field == null)
                return 0;
            switch (field.GetType().Name)
            {
                case "Int32":
                case "Int64":
                case "Decimal":
                    field = Convert.ToDouble(field, CultureInfo.InvariantCulture);
                    return 1;
                case "Double":
                    return 1;
                case "String":
                    System.Double tmp_Double;
                    if (System.Double.TryParse((field as String), NumberStyles.Any, CultureInfo.InvariantCulture, out tmp_Double))
                    {
                        field = tmp_Double;
                        return 3;
                    }
                    System.Boolean tmp_Boolean;
                    if (System.Boolean.TryParse((field as String), out tmp_Boolean))
                    {
                        field = tmp_Boolean;
                        return 4;
                    }
                    System.DateTime tmp_DateTime;
                    if (System.DateTime.TryParse((field as String), CultureInfo.InvariantCulture, DateTimeStyles.None, out tmp_DateTime))
                    {
                        field = tmp_DateTime;
                        return 5;
                    }
                    System.Guid tmp_Guid;
                    if (System.Guid.TryParse((field as String), out tmp_Guid))
                    {
                        field = tmp_Guid;
                        return 3;
                    }
                    return 2;
                case "Guid":
                    return 3;
                case "Boolean":
                    return 4;
                case "DateTime":
                    return 5;
                default:
                    return 10;
            }
        }
        /// <summary>
        /// Both arguments are ranked first, so they may be rewritten before any branch runs.
        /// Example: left "42" and right 10 become 42.0 (rank 3) and 10.0 (rank 1), both doubles, so
        /// nothing more changes.
        /// </summary>
        public static void CastValues(ref object left, ref object right)
        {
            if (ComparisonPriority(ref left) < ComparisonPriority(ref right))
            {
                if (left == null)
                {
                    Type _type = right.GetType();
                    right = krnlHelper.NormalizeObject(right, ref _type);
                }
                else if (left.GetType() == typeof(string))
                {
                    // A left that is still a string is rank 2 text. For example, "abc" against
                    // true turns the right into "True", and they compare as text.
                    right = right.ToString();
                }
                else if (right.GetType() == typeof(string))
                {
                    left = left.ToString();
                }
                else if (right.GetType() != left.GetType())
                    right = Convert.ChangeType(right, left.GetType(), CultureInfo.InvariantCulture);
            }
            else
            {
                if (right == null)
                {
                    if (left != null)
                    {
                        Type _type = left.GetType();
                        left = krnlHelper.NormalizeObject(left, ref _type);
                    }
                }
                else if (right.GetType() == typeof(string))
                    left = left.ToString();
                else if (left.GetType() == typeof(string))
                    right = right.ToString();
                else if (left.GetType() != right.GetType())
                    left = Convert.ChangeType(left, right.GetType(), CultureInfo.InvariantCulture);
            }
        }
    }
}
