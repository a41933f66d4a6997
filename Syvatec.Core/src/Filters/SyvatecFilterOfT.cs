/*
 * Holds a typed value that is written as a string expression and resolved against a view-model
 * dictionary. Init classifies the string by its first character: '&' marks a reference to a
 * view-model key, '{' is parsed into a tree of IBase nodes, and anything else is converted to T
 * with the invariant culture. Value resolves on every read, either by looking up the key, by
 * evaluating the tree against the view model, or by returning the stored literal, and falls back
 * to default(T) on any exception. While parsing, every '&' token is recorded in Dependencies. The
 * view model only matters when Value is read, so the two Init overloads can run in either order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Syvatec.Core.Filters.Evaluation;
using Syvatec.Core.Filters.Logical;
using Syvatec.Core.Rest.Interfaces;

namespace Syvatec.Core.Filters
{
    public class SyvatecFilter<T> : IRestSyvatecFilter, IDisposable
    {
        /// <summary>
        /// Only set for literal expressions. For references and filters it stays default(T).
        /// </summary>
        private T _value;
        private IDictionary<string, object> _viewModel;
        /// <summary>
        /// The raw expression. IsEmpty, Expression and Clone(SyvatecFilter&lt;T&gt;) all work from
        /// this text rather than from the resolved value.
        /// </summary>
        private string _value_string;

        /// <summary>
        /// Keys with the leading '&amp;' and any ":loc" or ":iso" suffix removed, so
        /// "&amp;price:loc" is stored as "price". Duplicates are kept, and Init does not clear the
        /// list, so parsing twice appends to it.
        /// </summary>
        public List<string> Dependencies { get; set; } = new List<string>();

        public SyvatecFilter()
        { }

        public SyvatecFilter(string value_string, IDictionary<string, object> viewModel)
        {
            Init(value_string);
            Init(viewModel);
        }

        #region *** IDisposable
        bool disposed = false;

        /// <summary>
        /// Disposal nulls the parse tree, so IsFilter becomes false afterwards. It also nulls
        /// Dependencies and the view model, so the instance is no longer meant to be read.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // dispose managed state
                    Dependencies.Clear();
                }

                Dependencies = null;
                _result = null;
                _viewModel = null;
                _value_string = null;
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // suppress finalization
            GC.SuppressFinalize(this);
        }

        // *** safe-guard for bad dispose client
        ~SyvatecFilter() { Dispose(false); }
        #endregion

        /// <summary>
        /// Rebuilds from the stored expression, so the tree and Dependencies are parsed again. The
        /// clone shares the same view-model dictionary instance.
        /// </summary>
        public static SyvatecFilter<T> Clone(SyvatecFilter<T> other)
        { return new SyvatecFilter<T>(other._value_string, other._viewModel); }

        /// <summary>
        /// Whatever text other.ToString() returns becomes the new expression and goes through
        /// Init's first-character classification.
        /// </summary>
        public static SyvatecFilter<T> Clone(SyvatecFilter other, IDictionary<string, object> viewModel)
        { return new SyvatecFilter<T>(other.ToString(), viewModel); }

        #region --- Properties
        public enum ESyvatecFilterType
        {
            value, filter, reference
        }

        /// <summary>
        /// Reference is checked before filter, and filter before value. A reference never has a
        /// parsed tree, because Init only parses strings that start with '{'.
        /// </summary>
        public ESyvatecFilterType Type =>
            this.IsReference
            ? ESyvatecFilterType.reference
            : this.IsFilter
                ? ESyvatecFilterType.filter
                : ESyvatecFilterType.value;

        public bool IsReference { get; private set; }

        /// <summary>
        /// This stays false when parsing failed, because Init swallows the syntax error and leaves
        /// the tree unset.
        /// </summary>
        public bool IsFilter => _result != null;

        public bool IsEmpty => string.IsNullOrEmpty(_value_string);

        public object Value
        {
            get
            {
                try
                {
                    // A reference drops only the '&', so "&total" reads key "total". Unlike
                    // Dependencies, a ":loc" or ":iso" suffix stays in the lookup key. A missing
                    // key throws, and the catch turns that into default(T).
                    return this.IsReference
                        ? _viewModel[_value_string.Substring(1)]
                        : _result != null
                            ? _result.Eval(_viewModel, null)
                            : (object)_value;
                }
                catch (Exception)
                { return default(T); }
            }
            // The cast runs outside any catch, so a value of the wrong type throws here. The
            // stored literal is only returned when the filter is neither a reference nor a parsed
            // filter.
            set => _value = (T)value;
        }

        /// <summary>
        /// Walks the JSON tokens once and builds the node tree on a stack. The _And pushed first
        /// gives top-level properties a logical parent. stack.FirstOrDefault returns the top of the
        /// stack once reading ends.
        /// </summary>
        private IBase Parse(string json_object)
        {
            if (json_object == null)
                return default(IBase);

            Stack<IBase> stack = new Stack<IBase>();
            int arrayStack = 0;
            try
            {
                stack.Push(new _And());

                // A bare reference such as "&a" is wrapped as { "$eval" : "&a" }, so it parses as
                // an $eval node.
                if (json_object.StartsWith("&"))
                    json_object = $"{{ \"$eval\" : \"{json_object}\" }}";

                StringReader stringReader = new StringReader(json_object);
                JsonTextReader reader = new JsonTextReader(stringReader);

                while (reader.Read())
                {
                    switch (reader.TokenType)
                    {
                        case JsonToken.PropertyName:
                            {
                                IBase item = default(IBase);
                                switch (reader.Value.ToString())
                                {
                                    case "$eq": item = new EqualFilter(); break;
                                    case "$gt": item = new GreaterThanFilter(); break;
                                    case "$gte": item = new GreaterThanOrEqualFilter(); break;
                                    case "$in": item = new InFilter(); break;
                                    case "$lt": item = new LessThanFilter(); break;
                                    case "$lte": item = new LessThanOrEqualFilter(); break;
                                    case "$ne": item = new NotEqualFilter(); break;
                                    case "$nin": item = new NotInFilter(); break;
                                    case "$exists": item = new _Exists(); break;
                                    case "$type": item = new _Type(); break;
                                    case "$abs": item = new _Abs(); break;
                                    case "$add": item = new _Add(); break;
                                    case "$array": item = new _Array(); break;
                                    case "$assigned": item = new _Assigned(); break;
                                    case "$ceil": item = new _Ceil(); break;
                                    case "$cond": item = new _Cond(); break;
                                    case "$switch": item = new _Switch(); break;
                                    case "$dec": item = new _Dec(); break;
                                    case "$divide": item = new _Divide(); break;
                                    case "$eval": item = new _Eval(); break;
                                    case "$first": item = new _First(); break;
                                    case "$floor": item = new _Floor(); break;
                                    case "$format": item = new _Format(); break;
                                    case "$inc": item = new _Inc(); break;
                                    case "$last": item = new _Last(); break;
                                    case "$max": item = new _Max(); break;
                                    case "$min": item = new _Min(); break;
                                    case "$mod": item = new _Mod(); break;
                                    case "$multiply": item = new _Multiply(); break;
                                    case "$placeholder": item = new _PlaceHolder(); break;
                                    case "$newguid": item = new _NewGuid(); break;
                                    case "$regex": item = new _Regex(); break;
                                    case "$round": item = new _Round(); break;
                                    case "$servicecall": item = new _ServiceCall(); break;
                                    case "$subtract": item = new _Subtract(); break;
                                    case "$trunc": item = new _Trunc(); break;
                                    case "$and": item = new _And(); break;
                                    case "$or": item = new _Or(); break;
                                    case "$not": item = new _Not(); break;
                                    case "$nor": item = new _Nor(); break;
                                    // Any property name that is not an operator becomes a _Value
                                    // node, for example a field name. Names starting with '&' are
                                    // also recorded as dependencies.
                                    default:
                                        var defval = reader.Value.ToString();
                                        item = new _Value(defval);
                                        if (defval.StartsWith("&"))
                                            Dependencies.Add(defval.Substring(1).Replace(":loc", string.Empty).Replace(":iso", string.Empty));
                                        break;
                                }

                                // Under a logical or element parent the new node is pushed as a
                                // new level. Under any other parent it is attached through Set.
                                if (stack.Peek().type == IBaseType.logical || stack.Peek().type == IBaseType.element)
                                    item.Push(stack);
                                else
                                    item.Set(stack);
                            }
                            break;
                        case JsonToken.Boolean:
                        case JsonToken.Float:
                        case JsonToken.Integer:
                        case JsonToken.Date:
                        case JsonToken.String:
                            {
                                // Only string tokens can be references. For numbers, booleans and
                                // dates the 'as string' yields null, and the check is false.
                                if ((reader.Value as string)?.StartsWith("&") ?? false)
                                    Dependencies.Add((reader.Value as string).Substring(1).Replace(":loc", string.Empty).Replace(":iso", string.Empty));

                                // Every scalar token goes into the value of whichever node is
                                // currently on top.
                                stack.Peek().value = new _Value(reader.Value);
                                break;
                            }
                        case JsonToken.StartArray:
                            {
                                // arrayStack tracks the array nesting depth. When the top is an
                                // operator wrapper whose inner operator takes arrays, the wrapper
                                // is replaced by an _ArrayValue collector. For a node that accepts
                                // arrays directly, the first level reuses the node, and deeper
                                // levels push collectors. With [1,[2,3]] the outer '[' brings the
                                // depth to 1, and the inner '[' brings it to 2 and pushes a
                                // collector.
                                if (stack.Peek() is _Operator && (stack.Peek() as _Operator)._operator.AcceptArrayValue)
                                {
                                    stack.Pop();
                                    arrayStack++;
                                    stack.Push(new _ArrayValue());
                                }
                                else if (stack.Peek().AcceptArrayValue)
                                {
                                    if (++arrayStack > 1)
                                        stack.Push(new _ArrayValue());
                                }
                            }
                            break;
                        case JsonToken.EndArray:
                            {
                                // A finished collector is popped and becomes the value of its
                                // parent. In the [1,[2,3]] case the inner ']' drops the depth back
                                // to 1.
                                if (stack.Peek() is _ArrayValue)
                                {
                                    var o = stack.Pop();
                                    stack.Peek().value = o;
                                    arrayStack--;
                                }
                                else if (arrayStack > 0 && stack.Peek().AcceptArrayValue)
                                {
                                    // A first-level array reused the accepting node, so only the
                                    // counter is lowered.
                                    arrayStack--;
                                }
                            }
                            break;
                        // Each closing brace ends one nesting level by removing its node from the
                        // stack.
                        case JsonToken.EndObject:
                            stack.Pop();
                            break;
                    }
                }
                reader = null;
                return stack.FirstOrDefault();
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception carrying the expression and the
                // original message. The original exception is not attached as the inner exception.
                throw new Exception($"Syntax error: {json_object}\n{ex.Message}");
            }
            finally
            {
                stack = null;
            }
        }

        public string Expression => _value_string;

        private IBase _result { get; set; }
        #endregion

        #region --- Init methods
        public void Init(string value_string)
        {
            // The expression is stored before classification, so Expression and IsEmpty reflect it
            // even if conversion or parsing fails.
            _value_string = value_string;

            // Errors are swallowed here. A failed conversion such as "abc" to int leaves _value
            // unchanged, and a failed parse leaves no tree.
            try
            {
                if (string.IsNullOrEmpty(value_string))
                    _value = default(T);
                else
                    switch (value_string[0])
                    {
                        case '&': // reference
                            IsReference = true;
                            break;
                        case '{': // filter
                            _result = Parse(value_string);
                            break;
                        default:
                            // The invariant culture makes "3.5" convert to 3.5 whatever the
                            // current culture is.
                            _value = (T)Convert.ChangeType(value_string, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
                            break;
                    }
            }
            catch
            {
            }
        }

        public void Init(IDictionary<string, object> viewModel) =>
            _viewModel = viewModel;
        #endregion

        /// <summary>
        /// This returns the resolved value's text, not the expression; use Expression to get the
        /// source string. For an unset literal of a reference type it returns null.
        /// </summary>
        public override string ToString() =>
            Value?.ToString();

        /// <summary>
        /// Value is read twice here, so a filter is evaluated twice. If the evaluated object is not
        /// exactly T, for example a boxed long where T is int, the cast throws.
        /// </summary>
        public static implicit operator T(SyvatecFilter<T> filter)
        => filter.Value == null
            ? default(T)
            : (T)filter.Value;
    }
}
