/*
 * Leaf node that holds a literal or a view-model reference. Eval turns the strings null, true and
 * false (in any case) into their values, resolves a string starting with & as a key into the view
 * model, and otherwise returns the stored value. IsNull records whether the last resolved value
 * was null. Set and Push attach the node as a field, wrapping it in an _Operator when needed.
 */
using Syvatec.Core.Filters.Evaluation;
using System.Collections.Generic;
using System;
using Syvatec.Core.Services;

namespace Syvatec.Core.Filters
{
    internal class _Value : IBase
    {
        private object _value { get; set; }
        public bool AcceptArrayValue => false;

        public _Value(object value)
        {
            _value = value;
        }

        public object Eval(IDictionary<string, object> viewModel, IBase parent = null)
        {
            // IsNull is reset on each call, and the literal branches below leave it false even for
            // the string null.
            IsNull = false;

            if (_value is string && _value.ToString().ToLower() == "null")
                return null;
            else if (_value is string && _value.ToString().ToLower() == "true")
                return true;
            else if (_value is string && _value.ToString().ToLower() == "false")
                return false;
            else if (_value is string && (_value as string).StartsWith("&"))
            {
                // A reference may carry a formatter after a colon: &due:loc becomes key due with
                // formatter loc.
                var value = (_value as string);

                var formatter = string.Empty;
                var index = value.IndexOf(':');
                if (index != -1)
                {
                    formatter = value.Substring(index + 1);
                    value = value.Substring(0, index);
                }
                
                var results = viewModel[value.Substring(1)];
                if (results is DateTime)
                {
                    // A date with loc uses the user's date format and with iso a fixed pattern
                    // with milliseconds; both return a string, and any other formatter falls
                    // through.
                    switch (formatter.ToLower())
                    {
                        case "loc":
                            return ((DateTime)results).ToString(SyvatecService.Service.UserInfo.dateformat);
                        case "iso":
                            return ((DateTime)results).ToString("yyyy-MM-ddTHH:mm:ss.fff");
                        default:
                            break;
                    }
                }

                // A null lookup sets IsNull, so parents such as _Not and _Nor can tell a missing
                // value from false.
                if (results == null)
                {
                    IsNull = true;
                    return null;
                }

                // Results that are not null pass through ComparisonPriority by reference before
                // they are returned.
                _ComparisonBase.ComparisonPriority(ref results);
                return results;
            }

            // Other values come back as stored, with IsNull set when the stored value is null.
            IsNull = _value == null ? true : false;
            return _value;
        }

        public List<IBase> array
        {
            get => throw new InvalidOperationException();
            set => throw new InvalidOperationException();
        }

        public IBase field
        {
            get => throw new InvalidOperationException();
            set => throw new InvalidOperationException();
        }
        public bool IsNull { get; set; }
        public IBaseType type => IBaseType.field;

        public IBase value
        {
            get => throw new InvalidOperationException();
            set => throw new InvalidOperationException();
        }

        public IBase _operator
        {
            get => throw new InvalidOperationException();
            set => throw new InvalidOperationException();
        }

        public void Push(Stack<IBase> stack)
        {
            // Wraps this value in a new _Operator, which takes it as its field and becomes the new
            // stack top.
            stack.Push(new _Operator(this, stack));
        }

        public void Set(Stack<IBase> stack)
        {
            // Fills an empty field slot on the top node; if the top already has a field, the top
            // is popped and a fresh _Operator is built for this value under the node beneath.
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
