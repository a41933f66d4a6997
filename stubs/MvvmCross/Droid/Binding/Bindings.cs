// Replacement for MvvmCross written for this project: binding descriptions and the "MvxBind"/"MvxLang"
// text syntax, source paths (properties and indexers, e.g. "Current.Value[name]") watched through
// INotifyPropertyChanged / INotifyCollectionChanged, and the binding that joins a source path to a target.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.ExtensionMethods;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Converters;

namespace MvvmCross.Binding
{
    /// <summary>The registries the bindings use; the setup fills them.</summary>
    public static class MvxBindingRegistries
    {
        public static MvxValueConverterRegistry ValueConverters { get; } = new MvxValueConverterRegistry();
        public static MvxTargetBindingFactoryRegistry TargetFactories { get; } = new MvxTargetBindingFactoryRegistry();
    }
}

namespace MvvmCross.Binding.Bindings
{
    public interface IMvxBinding : IDisposable { }

    public interface IMvxUpdateableBinding : IMvxBinding
    {
        object DataContext { get; set; }
    }

    /// <summary>One step of a source path: a property name or an indexer key.</summary>
    public class MvxPathStep
    {
        public string Name { get; set; }
        public object Index { get; set; }
        public bool IsIndex => Name == null;
        public override string ToString() => IsIndex ? $"[{Index}]" : Name;
    }

    public class MvxBindingDescription
    {
        public string TargetName { get; set; }
        public List<MvxPathStep> SourcePath { get; set; } = new List<MvxPathStep>();
        public IMvxValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object FallbackValue { get; set; }
        public MvxBindingMode Mode { get; set; }
        public override string ToString() => $"{TargetName} {string.Join(".", SourcePath)}";
    }

    /// <summary>Reads "Target Path[, Converter=Name][, ConverterParameter=x][, FallbackValue=x][, Mode=TwoWay]; ..."
    /// and the MvxLang form "Target Key; ..." (the key looked up through TextSource with the Language converter).</summary>
    public static class MvxBindingDescriptionParser
    {
        public static List<MvxBindingDescription> Parse(string text)
        {
            var result = new List<MvxBindingDescription>();
            foreach (var clause in SplitTopLevel(text ?? "", ';'))
            {
                var c = clause.Trim();
                if (c.Length == 0) continue;
                var cut = c.IndexOfAny(new[] { ' ', '\t', '\r', '\n' });
                var d = new MvxBindingDescription { TargetName = cut < 0 ? c : c.Substring(0, cut) };
                foreach (var part in SplitTopLevel(cut < 0 ? "" : c.Substring(cut + 1), ','))
                {
                    var p = part.Trim();
                    var eq = p.IndexOf('=');
                    var key = eq > 0 ? p.Substring(0, eq).Trim() : null;
                    var value = eq > 0 ? p.Substring(eq + 1).Trim() : null;
                    switch (key)
                    {
                        case "Converter":
                            d.Converter = MvxBindingRegistries.ValueConverters.Find(Unquote(value));
                            if (d.Converter == null) MvxBindingLog.Warn($"converter '{value}' not found in '{c}'");
                            break;
                        case "ConverterParameter": d.ConverterParameter = ReadValue(value); break;
                        case "FallbackValue": d.FallbackValue = ReadValue(value); break;
                        case "Mode": d.Mode = (MvxBindingMode)Enum.Parse(typeof(MvxBindingMode), value, true); break;
                        case "Path": case "Source": d.SourcePath = ParsePath(Unquote(value)); break;
                        // A part with no "=" or with an unrecognised key becomes the source path
                        // as written, so a function-style part such as Conv(Name) becomes a single
                        // property step with that literal name; MvvmCross's default Tibet parser
                        // instead reads it as a call to the converter Conv on the path Name.
                        default: d.SourcePath = ParsePath(p); break;
                    }
                }
                result.Add(d);
            }
            return result;
        }

        public static List<MvxBindingDescription> ParseLanguage(string text, string sourcePath = "TextSource")
            => SplitTopLevel(text ?? "", ';').Select(c => c.Trim()).Where(c => c.Length > 0).Select(c =>
            {
                var cut = c.IndexOf(' ');
                var key = cut < 0 ? c : c.Substring(cut + 1).Trim();
                return new MvxBindingDescription
                {
                    TargetName = cut < 0 ? "Text" : c.Substring(0, cut),
                    SourcePath = ParsePath(sourcePath),
                    Converter = MvxBindingRegistries.ValueConverters.Find("Language"),
                    ConverterParameter = key,
                    FallbackValue = key,
                    Mode = MvxBindingMode.OneTime
                };
            }).ToList();

        /// <summary>"A.B[key].C" into steps; "" and "." mean the data context itself. Quoted keys are strings,
        /// unquoted numeric keys are ints (used as text where the indexer takes a string).</summary>
        public static List<MvxPathStep> ParsePath(string path)
        {
            var steps = new List<MvxPathStep>();
            path = path?.Trim() ?? "";
            var name = new StringBuilder();
            void FlushName()
            {
                if (name.Length > 0) steps.Add(new MvxPathStep { Name = name.ToString().Trim() });
                name.Clear();
            }
            for (var i = 0; i < path.Length; i++)
            {
                var ch = path[i];
                if (ch == '.') FlushName();
                else if (ch == '[')
                {
                    FlushName();
                    var end = i + 1;
                    char quote = '\0';
                    for (; end < path.Length; end++)
                    {
                        if (quote != '\0') { if (path[end] == quote) quote = '\0'; }
                        else if (path[end] == '\'' || path[end] == '"') quote = path[end];
                        else if (path[end] == ']') break;
                    }
                    var raw = path.Substring(i + 1, Math.Max(0, end - i - 1)).Trim();
                    var isQuoted = raw.Length >= 2 && (raw[0] == '\'' || raw[0] == '"');
                    steps.Add(new MvxPathStep { Index = isQuoted ? raw.Substring(1, raw.Length - 2) : int.TryParse(raw, out var n) ? n : (object)raw });
                    i = end;
                }
                else name.Append(ch);
            }
            FlushName();
            return steps;
        }

        static object ReadValue(string value)
        {
            if (value == null) return null;
            if (value.Length >= 2 && (value[0] == '\'' || value[0] == '"')) return Unquote(value);
            if (value == "null") return null;
            if (bool.TryParse(value, out var b)) return b;
            if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l)) return l;
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) return d;
            return value;
        }

        static string Unquote(string value)
            => value != null && value.Length >= 2 && (value[0] == '\'' || value[0] == '"') && value[value.Length - 1] == value[0]
                ? value.Substring(1, value.Length - 2) : value;

        /// <summary>Splits at the separator outside quotes, brackets and parentheses.</summary>
        static IEnumerable<string> SplitTopLevel(string text, char separator)
        {
            int depth = 0, start = 0;
            char quote = '\0';
            for (var i = 0; i < text.Length; i++)
            {
                var ch = text[i];
                if (quote != '\0') { if (ch == quote) quote = '\0'; continue; }
                if (ch == '\'' || ch == '"') quote = ch;
                else if (ch == '[' || ch == '(' || ch == '{') depth++;
                else if (ch == ']' || ch == ')' || ch == '}') depth--;
                else if (ch == separator && depth == 0)
                {
                    yield return text.Substring(start, i - start);
                    start = i + 1;
                }
            }
            yield return text.Substring(start);
        }
    }

    static class MvxBindingLog
    {
        public static void Warn(string message)
        {
            if (MvvmCross.Mvx.IoCProvider.TryResolve(out MvvmCross.Logging.IMvxLog log)) log.Log(MvvmCross.Logging.MvxLogLevel.Warn, "Binding: " + message);
        }
    }

    /// <summary>Follows a path from a root object, re-reading from the step whose object reports a change
    /// (PropertyChanged with the step's name or an empty name, "Item[]" for indexers, CollectionChanged).</summary>
    public class MvxSourceChain : IDisposable
    {
        readonly List<MvxPathStep> _steps;
        readonly object[] _objects;
        readonly Action[] _unsubscribe;
        readonly Action _changed;
        readonly object _lock = new object();

        public MvxSourceChain(object root, List<MvxPathStep> steps, Action changed)
        {
            _steps = steps;
            _objects = new object[steps.Count + 1];
            _unsubscribe = new Action[steps.Count];
            _objects[0] = root;
            _changed = changed;
            lock (_lock) Rebuild(0);
        }

        void Rebuild(int from)
        {
            for (var i = from; i < _steps.Count; i++)
            {
                _unsubscribe[i]?.Invoke();
                _unsubscribe[i] = null;
                var obj = _objects[i];
                if (obj != null && _changed != null) Subscribe(i, obj);
                _objects[i + 1] = obj != null && TryGet(obj, _steps[i], out var v) ? v : null;
            }
        }

        void Subscribe(int level, object obj)
        {
            var step = _steps[level];
            Action unsub = null;
            if (obj is INotifyPropertyChanged npc)
            {
                PropertyChangedEventHandler h = (s, e) =>
                {
                    var n = e.PropertyName;
                    if (string.IsNullOrEmpty(n) || (step.IsIndex ? n == "Item[]" || n == "Item" || n == $"Item[{step.Index}]" : n == step.Name))
                        OnChanged(level, obj);
                };
                npc.PropertyChanged += h;
                unsub = () => npc.PropertyChanged -= h;
            }
            if (step.IsIndex && obj is INotifyCollectionChanged ncc)
            {
                NotifyCollectionChangedEventHandler h = (s, e) => OnChanged(level, obj);
                ncc.CollectionChanged += h;
                var before = unsub;
                unsub = () => { before?.Invoke(); ncc.CollectionChanged -= h; };
            }
            _unsubscribe[level] = unsub;
        }

        void OnChanged(int level, object obj)
        {
            lock (_lock)
            {
                if (_disposed || _objects[level] != obj) return;
                Rebuild(level);
            }
            _changed?.Invoke();
        }

        bool _disposed;

        public bool TryGetValue(out object value)
        {
            lock (_lock)
            {
                value = null;
                if (_steps.Count == 0) { value = _objects[0]; return true; }
                var parent = _objects[_steps.Count - 1];
                if (parent == null) return false;
                // The last step is read fresh: a value without change notification still reads current.
                return TryGet(parent, _steps[_steps.Count - 1], out value);
            }
        }

        public bool TrySetValue(object value)
        {
            object parent;
            lock (_lock) parent = _steps.Count == 0 ? null : _objects[_steps.Count - 1];
            if (parent == null) return false;
            var step = _steps[_steps.Count - 1];
            if (!step.IsIndex)
            {
                var p = MvxValueHelpers.FindProperty(parent.GetType(), step.Name);
                if (p == null || !p.CanWrite) return false;
                p.SetValue(parent, p.PropertyType.MakeSafeValue(value));
                return true;
            }
            if (parent is Array array) { array.SetValue(array.GetType().GetElementType().MakeSafeValue(value), Convert.ToInt32(step.Index)); return true; }
            var indexer = FindIndexer(parent.GetType(), step.Index, out var key);
            if (indexer != null && indexer.CanWrite) { indexer.SetValue(parent, indexer.PropertyType.MakeSafeValue(value), new[] { key }); return true; }
            if (parent is IList list) { list[Convert.ToInt32(step.Index)] = value; return true; }
            if (parent is IDictionary dict) { dict[step.Index] = value; return true; }
            return false;
        }

        /// <summary>The declared type of the value at the end of the path (object when unknown).</summary>
        public Type ValueType
        {
            get
            {
                object parent;
                lock (_lock) parent = _steps.Count == 0 ? _objects[0] : _objects[_steps.Count - 1];
                if (parent == null) return typeof(object);
                if (_steps.Count == 0) return parent.GetType();
                var step = _steps[_steps.Count - 1];
                if (!step.IsIndex) return MvxValueHelpers.FindProperty(parent.GetType(), step.Name)?.PropertyType ?? typeof(object);
                if (parent is Array array) return array.GetType().GetElementType();
                return FindIndexer(parent.GetType(), step.Index, out _)?.PropertyType ?? typeof(object);
            }
        }

        static bool TryGet(object obj, MvxPathStep step, out object value)
        {
            value = null;
            try
            {
                if (!step.IsIndex)
                {
                    var p = MvxValueHelpers.FindProperty(obj.GetType(), step.Name);
                    if (p == null || !p.CanRead) return false;
                    value = p.GetValue(obj);
                    return true;
                }
                if (obj is Array array) { value = array.GetValue(Convert.ToInt32(step.Index)); return true; }
                var indexer = FindIndexer(obj.GetType(), step.Index, out var key);
                if (indexer != null) { value = indexer.GetValue(obj, new[] { key }); return true; }
                if (obj is IList list) { value = list[Convert.ToInt32(step.Index)]; return true; }
                if (obj is IDictionary dict) { value = dict[step.Index]; return true; }
            }
            catch (Exception e) when (e is TargetInvocationException || e is ArgumentException || e is KeyNotFoundException || e is InvalidCastException || e is FormatException)
            {
            }
            return false;
        }

        static PropertyInfo FindIndexer(Type type, object index, out object key)
        {
            var indexers = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 1).ToList();
            var exact = indexers.FirstOrDefault(p => p.GetIndexParameters()[0].ParameterType.IsInstanceOfType(index));
            if (exact != null) { key = index; return exact; }
            var byText = indexers.FirstOrDefault(p => p.GetIndexParameters()[0].ParameterType == typeof(string));
            if (byText != null) { key = index?.ToString(); return byText; }
            var any = indexers.FirstOrDefault();
            key = any == null ? null : any.GetIndexParameters()[0].ParameterType.MakeSafeValue(index);
            return any;
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _disposed = true;
                for (var i = 0; i < _unsubscribe.Length; i++) { _unsubscribe[i]?.Invoke(); _unsubscribe[i] = null; }
            }
        }
    }

    /// <summary>Joins a source path (from the data context) and a target binding: the target is set from the
    /// source (modes OneWay, TwoWay, OneTime) and the source from the target's changes (TwoWay, OneWayToSource).</summary>
    public class MvxFullBinding : IMvxUpdateableBinding
    {
        readonly MvxBindingDescription _description;
        IMvxTargetBinding _target;
        MvxSourceChain _source;
        readonly MvxBindingMode _mode;
        object _dataContext;
        bool _updatingSource;

        public MvxFullBinding(IMvxTargetBinding target, MvxBindingDescription description)
        {
            _target = target;
            _description = description;
            _mode = description.Mode == MvxBindingMode.Default ? target.DefaultMode : description.Mode;
            if (_mode == MvxBindingMode.TwoWay || _mode == MvxBindingMode.OneWayToSource)
            {
                target.SubscribeToEvents();
                target.ValueChanged += OnTargetChanged;
            }
        }

        /// <summary>Makes the binding for one view and description, or null (logged) when the view has no such target.</summary>
        public static MvxFullBinding Create(object view, MvxBindingDescription description)
        {
            // When no target binding can be made, this stub logs and returns null, and every
            // caller shown skips that description; MvvmCross's MvxFullBinding is still constructed
            // in that case and only logs a warning.
            if (!MvxBindingRegistries.TargetFactories.TryCreateBinding(view, description.TargetName, out var target))
            {
                MvxBindingLog.Warn($"no target '{description.TargetName}' on {view?.GetType().Name}");
                return null;
            }
            return new MvxFullBinding(target, description);
        }

        public object DataContext
        {
            get => _dataContext;
            set
            {
                _dataContext = value;
                _source?.Dispose();
                var watch = _mode == MvxBindingMode.OneWay || _mode == MvxBindingMode.TwoWay;
                _source = new MvxSourceChain(value, _description.SourcePath, watch ? () => MvxBindingThreading.RunOnUi(UpdateTarget) : (Action)null);
                if (_mode != MvxBindingMode.OneWayToSource) UpdateTarget();
            }
        }

        void UpdateTarget()
        {
            var source = _source;
            var target = _target;
            if (source == null || target == null || _updatingSource) return;
            try
            {
                object value;
                if (!source.TryGetValue(out value)) value = MvxBindingConstant.UnsetValue;
                else if (_description.Converter != null)
                    value = _description.Converter.Convert(value, target.TargetType, _description.ConverterParameter, CultureInfo.CurrentUICulture);
                if (value == MvxBindingConstant.DoNothing) return;
                if (value == MvxBindingConstant.UnsetValue) value = _description.FallbackValue;
                target.SetValue(value);
            }
            catch (Exception e)
            {
                MvxBindingLog.Warn($"updating target {_description}: {e.GetBaseException().Message}");
            }
        }

        void OnTargetChanged(object sender, MvxTargetChangedEventArgs e)
        {
            var source = _source;
            if (source == null) return;
            try
            {
                var value = e.Value;
                if (_description.Converter != null)
                    value = _description.Converter.ConvertBack(value, source.ValueType, _description.ConverterParameter, CultureInfo.CurrentUICulture);
                if (value == MvxBindingConstant.DoNothing || value == MvxBindingConstant.UnsetValue) return;
                _updatingSource = true;
                source.TrySetValue(value);
            }
            catch (Exception ex)
            {
                MvxBindingLog.Warn($"updating source {_description}: {ex.GetBaseException().Message}");
            }
            finally { _updatingSource = false; }
        }

        public void Dispose()
        {
            _source?.Dispose();
            _source = null;
            if (_target != null)
            {
                _target.ValueChanged -= OnTargetChanged;
                _target.Dispose();
                _target = null;
            }
        }
    }
}

namespace MvvmCross.Binding.Binders
{
    using MvvmCross.Binding.Bindings;

    public interface IMvxBinder
    {
        IEnumerable<IMvxUpdateableBinding> Bind(object source, object target, string bindingText);
    }

    /// <summary>Binds a target to a source from MvxBind text.</summary>
    public class MvxFromTextBinder : IMvxBinder
    {
        public IEnumerable<IMvxUpdateableBinding> Bind(object source, object target, string bindingText)
            => MvxBindingDescriptionParser.Parse(bindingText).Select(d => MvxFullBinding.Create(target, d)).Where(b => b != null)
                .Select(b => { b.DataContext = source; return (IMvxUpdateableBinding)b; }).ToList();
    }
}
