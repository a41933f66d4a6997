// Replacement for MvvmCross written for this project: binding modes, target bindings (the view side of a
// binding), the registry of target-binding factories and the reflection fallback (a view property, two-way
// through its XChanged/XChange event, or an event that runs a bound ICommand).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Input;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.ExtensionMethods;

namespace MvvmCross.Binding
{
    /// <summary>
    /// Connects bound values to view members. A registry takes a view and a target name and tries
    /// the factories registered for types the view is an instance of, most derived type first.
    /// Without a match, it reflects a public property of that name, or else a public event that
    /// runs the bound ICommand when it can execute. A property binding is two-way when the view has
    /// an XChanged or XChange event and the property is readable. It converts each incoming value
    /// with MakeSafeValue, which returns the value unchanged when no enum or IConvertible
    /// conversion applies or the conversion throws. It also drops ValueChanged raised while its own
    /// SetValue runs. CreateHandler builds handlers of any delegate type, with a compiled
    /// expression returning the default value for non-void delegates. Property bindings attach
    /// their handler only in SubscribeToEvents, while event bindings attach in their constructor.
    /// </summary>
    public enum MvxBindingMode { Default, TwoWay, OneWay, OneTime, OneWayToSource }

    /// <summary>Values a converter may return: UnsetValue uses the fallback, DoNothing leaves the target as is.</summary>
    public static class MvxBindingConstant
    {
        public static readonly object UnsetValue = new object();
        public static readonly object DoNothing = new object();
    }

    /// <summary>How a source change reaches the view: the platform puts its UI-thread runner here.</summary>
    public static class MvxBindingThreading
    {
        public static Action<Action> RunOnUi = action => action();
    }

    public static class MvxValueHelpers
    {
        /// <summary>Truth of a bound value as the visibility bindings read it: bool, non-zero number, non-empty text, any other object.</summary>
        public static bool IsTrue(object value) => value switch
        {
            null => false,
            bool b => b,
            string s => s.Length > 0,
            char c => c != '\0',
            IConvertible c when value.GetType().IsPrimitive || value is decimal => c.ToDouble(CultureInfo.InvariantCulture) != 0,
            _ => true
        };

        /// <summary>A handler of any event delegate type that calls the action.</summary>
        public static Delegate CreateHandler(Type delegateType, Action action)
        {
            if (delegateType == typeof(EventHandler)) return new EventHandler((s, e) => action());
            if (delegateType.IsGenericType && delegateType.GetGenericTypeDefinition() == typeof(EventHandler<>))
                return (Delegate)typeof(MvxValueHelpers).GetMethod(nameof(Handler), BindingFlags.NonPublic | BindingFlags.Static)
                    .MakeGenericMethod(delegateType.GetGenericArguments()).Invoke(null, new object[] { action });
            var invoke = delegateType.GetMethod("Invoke");
            var ps = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
            Expression body = Expression.Invoke(Expression.Constant(action));
            if (invoke.ReturnType != typeof(void)) body = Expression.Block(body, Expression.Default(invoke.ReturnType));
            return Expression.Lambda(delegateType, body, ps).Compile();
        }

        static EventHandler<T> Handler<T>(Action action) => (s, e) => action();

        /// <summary>The public instance property of that name, the most derived one when a subclass hides it.</summary>
        public static PropertyInfo FindProperty(Type type, string name)
            => type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.Name == name && p.GetIndexParameters().Length == 0)
                .OrderByDescending(p => Depth(p.DeclaringType)).FirstOrDefault();

        public static EventInfo FindEvent(Type type, string name)
            => type.GetEvents(BindingFlags.Public | BindingFlags.Instance).Where(e => e.Name == name)
                .OrderByDescending(e => Depth(e.DeclaringType)).FirstOrDefault();

        public static int Depth(Type type)
        {
            var d = 0;
            for (var t = type; t != null; t = t.BaseType) d++;
            return d;
        }
    }
}

namespace MvvmCross.Binding.ExtensionMethods
{
    public static class MvxTypeExtensions
    {
        /// <summary>Converts a value to a property type where a plain conversion exists; otherwise returns it unchanged.</summary>
        public static object MakeSafeValue(this Type type, object value)
        {
            if (type == null || type == typeof(object)) return value;
            var t = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || (value is string e && e.Length == 0 && t != typeof(string) && t != type))
                return type.IsValueType && t == type ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            if (t == typeof(string)) return value.ToString();
            try
            {
                if (t.IsEnum) return value is string s ? Enum.Parse(t, s, true) : Enum.ToObject(t, value);
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(t))
                    return Convert.ChangeType(value, t, CultureInfo.CurrentCulture);
            }
            catch (Exception) { }
            return value;
        }
    }
}

namespace MvvmCross.Binding.Bindings.Target
{
    public class MvxTargetChangedEventArgs : EventArgs
    {
        public MvxTargetChangedEventArgs(object value) { Value = value; }
        public object Value { get; }
    }

    public interface IMvxTargetBinding : IDisposable
    {
        Type TargetType { get; }
        MvxBindingMode DefaultMode { get; }
        void SetValue(object value);
        void SubscribeToEvents();
        event EventHandler<MvxTargetChangedEventArgs> ValueChanged;
    }

    public abstract class MvxTargetBinding : IMvxTargetBinding
    {
        protected MvxTargetBinding(object target) { Target = target; }

        protected object Target { get; private set; }
        public abstract Type TargetType { get; }
        public virtual MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
        public event EventHandler<MvxTargetChangedEventArgs> ValueChanged;

        public abstract void SetValue(object value);
        public virtual void SubscribeToEvents() { }
        protected virtual void FireValueChanged(object newValue) => ValueChanged?.Invoke(this, new MvxTargetChangedEventArgs(newValue));

        public void Dispose()
        {
            Dispose(true);
            ValueChanged = null;
            Target = null;
        }

        protected virtual void Dispose(bool isDisposing) { }
    }

    /// <summary>Converts the value to the target type where it can and calls SetValueImpl; a change the target
    /// reports while its value is being set is not sent back.</summary>
    public abstract class MvxConvertingTargetBinding : MvxTargetBinding
    {
        bool _isUpdatingTarget;

        protected MvxConvertingTargetBinding(object target) : base(target) { }

        public override void SetValue(object value)
        {
            var target = Target;
            if (target == null) return;
            _isUpdatingTarget = true;
            try { SetValueImpl(target, TargetType.MakeSafeValue(value)); }
            finally { _isUpdatingTarget = false; }
        }

        protected abstract void SetValueImpl(object target, object value);

        protected override void FireValueChanged(object newValue)
        {
            if (!_isUpdatingTarget) base.FireValueChanged(newValue);
        }
    }

    /// <summary>A public property of the view; two-way when the view has an XChanged or XChange event.</summary>
    public class MvxPropertyInfoTargetBinding : MvxConvertingTargetBinding
    {
        readonly PropertyInfo _property;
        readonly EventInfo _changed;
        Delegate _handler;

        public MvxPropertyInfoTargetBinding(object target, PropertyInfo property) : base(target)
        {
            _property = property;
            _changed = MvxValueHelpers.FindEvent(target.GetType(), property.Name + "Changed") ?? MvxValueHelpers.FindEvent(target.GetType(), property.Name + "Change");
        }

        public override Type TargetType => _property.PropertyType;
        public override MvxBindingMode DefaultMode => _changed != null && _property.CanRead ? MvxBindingMode.TwoWay : MvxBindingMode.OneWay;

        protected override void SetValueImpl(object target, object value)
        {
            if (_property.CanWrite) _property.SetValue(target, value);
        }

        public override void SubscribeToEvents()
        {
            if (_changed == null || _handler != null || Target == null) return;
            var target = Target;
            _handler = MvxValueHelpers.CreateHandler(_changed.EventHandlerType, () => FireValueChanged(_property.GetValue(target)));
            _changed.AddEventHandler(target, _handler);
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing && _handler != null && Target != null) _changed.RemoveEventHandler(Target, _handler);
            _handler = null;
        }
    }

    /// <summary>An event of the view that runs the bound ICommand (when it can execute).</summary>
    public class MvxEventInfoTargetBinding : MvxTargetBinding
    {
        readonly EventInfo _event;
        readonly Delegate _handler;
        ICommand _command;

        public MvxEventInfoTargetBinding(object target, EventInfo eventInfo) : base(target)
        {
            _event = eventInfo;
            _handler = MvxValueHelpers.CreateHandler(eventInfo.EventHandlerType, () =>
            {
                if (_command?.CanExecute(null) == true) _command.Execute(null);
            });
            _event.AddEventHandler(target, _handler);
        }

        public override Type TargetType => typeof(ICommand);
        public override void SetValue(object value) => _command = value as ICommand;

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing && Target != null) _event.RemoveEventHandler(Target, _handler);
        }
    }
}

namespace MvvmCross.Binding.Bindings.Target.Construction
{
    public class MvxTypeAndNamePair
    {
        public MvxTypeAndNamePair(Type type, string name) { Type = type; Name = name; }
        public Type Type { get; }
        public string Name { get; }
    }

    public interface IMvxTargetBindingFactory
    {
        bool TryCreateBinding(object target, string targetName, out IMvxTargetBinding binding);
    }

    public interface IMvxPluginTargetBindingFactory : IMvxTargetBindingFactory
    {
        IEnumerable<MvxTypeAndNamePair> SupportedTypes { get; }
    }

    public interface IMvxTargetBindingFactoryRegistry : IMvxTargetBindingFactory
    {
        void RegisterFactory(IMvxPluginTargetBindingFactory factory);
    }

    /// <summary>Creates the binding of one target name for views of type TTarget (and subclasses).</summary>
    public class MvxCustomBindingFactory<TTarget> : IMvxPluginTargetBindingFactory where TTarget : class
    {
        readonly string _targetName;
        readonly Func<TTarget, IMvxTargetBinding> _creator;

        public MvxCustomBindingFactory(string targetName, Func<TTarget, IMvxTargetBinding> creator)
        {
            _targetName = targetName;
            _creator = creator;
        }

        public IEnumerable<MvxTypeAndNamePair> SupportedTypes => new[] { new MvxTypeAndNamePair(typeof(TTarget), _targetName) };

        public bool TryCreateBinding(object target, string targetName, out IMvxTargetBinding binding)
        {
            binding = target is TTarget t && targetName == _targetName ? _creator(t) : null;
            return binding != null;
        }
    }

    /// <summary>Registered factories by (view type, name); the one for the most derived matching type wins, a
    /// later registration replaces an earlier one for the same pair. Without one: the view's property of that
    /// name, else its event of that name.</summary>
    public class MvxTargetBindingFactoryRegistry : IMvxTargetBindingFactoryRegistry
    {
        readonly List<(MvxTypeAndNamePair Pair, IMvxPluginTargetBindingFactory Factory)> _entries = new List<(MvxTypeAndNamePair, IMvxPluginTargetBindingFactory)>();

        public void RegisterFactory(IMvxPluginTargetBindingFactory factory)
        {
            lock (_entries)
                foreach (var pair in factory.SupportedTypes)
                {
                    _entries.RemoveAll(e => e.Pair.Type == pair.Type && e.Pair.Name == pair.Name);
                    _entries.Add((pair, factory));
                }
        }

        public bool TryCreateBinding(object target, string targetName, out IMvxTargetBinding binding)
        {
            binding = null;
            if (target == null || string.IsNullOrEmpty(targetName)) return false;
            List<IMvxPluginTargetBindingFactory> candidates;
            lock (_entries)
                candidates = _entries.Where(e => e.Pair.Name == targetName && e.Pair.Type.IsInstanceOfType(target))
                    .OrderByDescending(e => MvxValueHelpers.Depth(e.Pair.Type)).Select(e => e.Factory).ToList();
            foreach (var factory in candidates)
                if (factory.TryCreateBinding(target, targetName, out binding)) return true;

            var property = MvxValueHelpers.FindProperty(target.GetType(), targetName);
            if (property != null) binding = new MvxPropertyInfoTargetBinding(target, property);
            else if (MvxValueHelpers.FindEvent(target.GetType(), targetName) is EventInfo ev) binding = new MvxEventInfoTargetBinding(target, ev);
            return binding != null;
        }
    }

    public static class MvxTargetBindingFactoryRegistryExtensions
    {
        public static void RegisterCustomBindingFactory<TView>(this IMvxTargetBindingFactoryRegistry registry, string customName, Func<TView, IMvxTargetBinding> creator)
            where TView : class
            => registry.RegisterFactory(new MvxCustomBindingFactory<TView>(customName, creator));
    }
}
