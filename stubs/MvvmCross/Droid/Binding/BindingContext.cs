// Replacement for MvvmCross written for this project: binding contexts (a data context and the bindings made
// against it, rebound when the data context changes) and the fluent binding set
// (CreateBindingSet<TView,TViewModel>().Bind(view).For(v => v.X).To(vm => vm.Y).WithConversion(...).Apply()).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using MvvmCross.Binding.Bindings;
using MvvmCross.Converters;

namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingContext : IDisposable
    {
        object DataContext { get; set; }
        event EventHandler DataContextChanged;
        void RegisterBinding(object target, IMvxUpdateableBinding binding);
        void ClearBindings(object target);
        void ClearAllBindings();
    }

    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }

    public class MvxBindingContext : IMvxBindingContext
    {
        readonly List<KeyValuePair<object, IMvxUpdateableBinding>> _bindings = new List<KeyValuePair<object, IMvxUpdateableBinding>>();
        object _dataContext;

        public MvxBindingContext() { }
        public MvxBindingContext(object dataContext) { _dataContext = dataContext; }

        public event EventHandler DataContextChanged;

        public object DataContext
        {
            get => _dataContext;
            set
            {
                _dataContext = value;
                List<IMvxUpdateableBinding> bindings;
                lock (_bindings) bindings = _bindings.Select(b => b.Value).ToList();
                foreach (var b in bindings) b.DataContext = value;
                DataContextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void RegisterBinding(object target, IMvxUpdateableBinding binding)
        {
            lock (_bindings) _bindings.Add(new KeyValuePair<object, IMvxUpdateableBinding>(target, binding));
        }

        /// <summary>Makes, binds to the current data context and registers one binding per description.</summary>
        public void AddBindings(object target, IEnumerable<MvxBindingDescription> descriptions)
        {
            foreach (var d in descriptions)
            {
                var binding = MvxFullBinding.Create(target, d);
                if (binding == null) continue;
                binding.DataContext = _dataContext;
                RegisterBinding(target, binding);
            }
        }

        public int BindingCount { get { lock (_bindings) return _bindings.Count; } }

        public void ClearBindings(object target)
        {
            List<IMvxUpdateableBinding> removed;
            lock (_bindings)
            {
                removed = _bindings.Where(b => Equals(b.Key, target)).Select(b => b.Value).ToList();
                _bindings.RemoveAll(b => Equals(b.Key, target));
            }
            foreach (var b in removed) b.Dispose();
        }

        public virtual void ClearAllBindings()
        {
            List<IMvxUpdateableBinding> removed;
            lock (_bindings) { removed = _bindings.Select(b => b.Value).ToList(); _bindings.Clear(); }
            foreach (var b in removed) b.Dispose();
        }

        public void Dispose() => Dispose(true);

        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing) ClearAllBindings();
        }
    }

    /// <summary>A binding context like any other here (the bindings run where their changes are raised, target
    /// updates go to the UI thread).</summary>
    public class MvxTaskBasedBindingContext : MvxBindingContext
    {
        /// <summary>
        /// In this stub the class adds nothing to its base and its bindings update synchronously on
        /// the thread that sets the data context, whereas the MvvmCross class of this name updates
        /// its bindings from background tasks.
        /// </summary>
        public MvxTaskBasedBindingContext() { }
        public MvxTaskBasedBindingContext(object dataContext) : base(dataContext) { }
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static MvxFluentBindingDescriptionSet<TOwningTarget, TSource> CreateBindingSet<TOwningTarget, TSource>(this TOwningTarget self)
            where TOwningTarget : class, IMvxBindingContextOwner
            => new MvxFluentBindingDescriptionSet<TOwningTarget, TSource>(self);

        public static void ClearAllBindings(this IMvxBindingContextOwner owner) => owner.BindingContext?.ClearAllBindings();
    }

    /// <summary>Collects binding descriptions for views of one owner; Apply() makes them against the owner's
    /// binding context (and its current data context).</summary>
    public class MvxFluentBindingDescriptionSet<TOwningTarget, TSource> : IDisposable
        where TOwningTarget : class, IMvxBindingContextOwner
    {
        readonly TOwningTarget _owner;
        readonly List<IMvxApplicableDescription> _descriptions = new List<IMvxApplicableDescription>();

        public MvxFluentBindingDescriptionSet(TOwningTarget owner) { _owner = owner; }

        public MvxFluentBindingDescription<TChildTarget, TSource> Bind<TChildTarget>(TChildTarget childTarget) where TChildTarget : class
        {
            var d = new MvxFluentBindingDescription<TChildTarget, TSource>(childTarget);
            lock (_descriptions) _descriptions.Add(d);
            return d;
        }

        public void Apply()
        {
            List<IMvxApplicableDescription> pending;
            lock (_descriptions) { pending = _descriptions.ToList(); _descriptions.Clear(); }
            var context = _owner.BindingContext;
            foreach (var d in pending)
            {
                var binding = MvxFullBinding.Create(d.Target, d.Description);
                if (binding == null) continue;
                binding.DataContext = context?.DataContext;
                context?.RegisterBinding(d.Target, binding);
            }
        }

        public void Dispose() => Apply();
    }

    public interface IMvxApplicableDescription
    {
        object Target { get; }
        MvxBindingDescription Description { get; }
    }

    public class MvxFluentBindingDescription<TTarget, TSource> : IMvxApplicableDescription where TTarget : class
    {
        public MvxFluentBindingDescription(TTarget target) { Target = target; }

        public object Target { get; }
        public MvxBindingDescription Description { get; } = new MvxBindingDescription();

        public MvxFluentBindingDescription<TTarget, TSource> For(string targetPropertyName)
        {
            Description.TargetName = targetPropertyName;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetProperty)
            => For(string.Join(".", MvxExpressionPath.Steps(targetProperty.Body)));

        public MvxFluentBindingDescription<TTarget, TSource> To(string sourcePropertyPath)
        {
            Description.SourcePath = MvxBindingDescriptionParser.ParsePath(sourcePropertyPath);
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> sourceProperty)
        {
            Description.SourcePath = MvxExpressionPath.Steps(sourceProperty.Body);
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> WithConversion(string converterName, object converterParameter = null)
            => WithConversion(MvxBindingRegistries.ValueConverters.Find(converterName), converterParameter);

        public MvxFluentBindingDescription<TTarget, TSource> WithConversion(IMvxValueConverter converter, object converterParameter = null)
        {
            Description.Converter = converter;
            Description.ConverterParameter = converterParameter;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> WithFallback(object fallback)
        {
            Description.FallbackValue = fallback;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> Mode(MvxBindingMode mode)
        {
            Description.Mode = mode;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> OneWay() => Mode(MvxBindingMode.OneWay);
        public MvxFluentBindingDescription<TTarget, TSource> TwoWay() => Mode(MvxBindingMode.TwoWay);
        public MvxFluentBindingDescription<TTarget, TSource> OneTime() => Mode(MvxBindingMode.OneTime);
        public MvxFluentBindingDescription<TTarget, TSource> OneWayToSource() => Mode(MvxBindingMode.OneWayToSource);
    }

    /// <summary>Turns x => x.A.B[key] into path steps; index arguments are evaluated (closures read at once).</summary>
    public static class MvxExpressionPath
    {
        public static List<MvxPathStep> Steps(Expression e)
        {
            var steps = new List<MvxPathStep>();
            Walk(e, steps);
            return steps;
        }

        static void Walk(Expression e, List<MvxPathStep> steps)
        {
            switch (e)
            {
                case UnaryExpression u when u.NodeType == ExpressionType.Convert || u.NodeType == ExpressionType.ConvertChecked:
                    Walk(u.Operand, steps);
                    break;
                case MemberExpression m:
                    if (m.Expression != null) Walk(m.Expression, steps);
                    steps.Add(new MvxPathStep { Name = m.Member.Name });
                    break;
                case MethodCallExpression c when c.Method.Name == "get_Item" && c.Arguments.Count == 1:
                    Walk(c.Object, steps);
                    steps.Add(new MvxPathStep { Index = Evaluate(c.Arguments[0]) });
                    break;
                case BinaryExpression b when b.NodeType == ExpressionType.ArrayIndex:
                    Walk(b.Left, steps);
                    steps.Add(new MvxPathStep { Index = Evaluate(b.Right) });
                    break;
                case ParameterExpression _:
                    break;
                default:
                    throw new ArgumentException($"Binding expression not supported: {e}");
            }
        }

        static object Evaluate(Expression e)
        {
            switch (e)
            {
                case ConstantExpression c: return c.Value;
                case MemberExpression m when m.Expression is ConstantExpression owner:
                    return m.Member is FieldInfo f ? f.GetValue(owner.Value) : ((PropertyInfo)m.Member).GetValue(owner.Value);
                default: return Expression.Lambda(e).Compile().DynamicInvoke();
            }
        }
    }
}
