// Replacement for MvvmCross written for this project: Android binding contexts and BindingInflate (layout
// inflation that binds each view from its local:MvxBind / local:MvxLang attributes), the Android target
// bindings (Text, Visible, Hidden, Visibility, Click, LongClick) and the visibility value converters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Input;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Bindings;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Converters;
using MvvmCross.Platforms.Android.Binding.Target;

namespace MvvmCross.Platforms.Android.Binding
{
    /// <summary>Reads the binding attributes of layout XML (namespace res-auto, i.e. "local:").</summary>
    public static class MvxAttributeHelpers
    {
        public const string ResAutoNamespace = "http://schemas.android.com/apk/res-auto";

        public static string ReadAttribute(IAttributeSet attrs, string name) => attrs?.GetAttributeValue(ResAutoNamespace, name);

        public static int ReadTemplateId(IAttributeSet attrs, string name) => attrs == null ? 0 : attrs.GetAttributeResourceValue(ResAutoNamespace, name, 0);

        /// <summary>
        /// The context argument is not used: the template id is read by attribute name from the
        /// res-auto namespace, and 0 comes back when attrs is null or the attribute is absent.
        /// MvvmCross reads it through the context's styled attributes.
        /// </summary>
        public static int ReadListItemTemplateId(Context context, IAttributeSet attrs) => ReadTemplateId(attrs, "MvxItemTemplate");

        /// <summary>
        /// As above, the context is not used and the id is read by name, with 0 when it is missing.
        /// </summary>
        public static int ReadDropDownListItemTemplateId(Context context, IAttributeSet attrs) => ReadTemplateId(attrs, "MvxDropDownItemTemplate");

        /// <summary>Binds a just-inflated view from its MvxBind and MvxLang attributes against the context's data context.</summary>
        public static void BindView(View view, IAttributeSet attrs, MvxBindingContext context)
        {
            if (view == null || context == null) return;
            var bind = ReadAttribute(attrs, "MvxBind");
            if (!string.IsNullOrWhiteSpace(bind)) context.AddBindings(view, MvxBindingDescriptionParser.Parse(bind));
            var lang = ReadAttribute(attrs, "MvxLang");
            if (!string.IsNullOrWhiteSpace(lang)) context.AddBindings(view, MvxBindingDescriptionParser.ParseLanguage(lang));
        }
    }

    /// <summary>The registrations every Android setup makes: Text, Visible, Hidden, Visibility, Click, LongClick.</summary>
    public static class MvxAndroidBindingBuilder
    {
        /// <summary>
        /// Only these six custom targets are registered, a small part of the set MvvmCross's
        /// Android binding builder registers.
        /// </summary>
        public static void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
            registry.RegisterCustomBindingFactory<TextView>("Text", v => new MvxTextViewTextTargetBinding(v));
            registry.RegisterCustomBindingFactory<View>("Visible", v => new MvxViewVisibleBinding(v, false));
            registry.RegisterCustomBindingFactory<View>("Hidden", v => new MvxViewVisibleBinding(v, true));
            registry.RegisterCustomBindingFactory<View>("Visibility", v => new MvxViewVisibilityBinding(v));
            registry.RegisterCustomBindingFactory<View>("Click", v => new MvxViewClickBinding(v, false));
            registry.RegisterCustomBindingFactory<View>("LongClick", v => new MvxViewClickBinding(v, true));
        }

        public static void FillValueConverters(IMvxValueConverterRegistry registry)
        {
            registry.AddOrOverwrite("Visibility", new MvxVisibilityValueConverter());
            registry.AddOrOverwrite("InvertedVisibility", new MvxInvertedVisibilityValueConverter());
            registry.AddOrOverwrite("Language", new MvvmCross.Localization.MvxLanguageConverter());
        }
    }

    /// <summary>Truthy value → Visible, else Gone (a ViewStates value passes through).</summary>
    public class MvxVisibilityValueConverter : IMvxValueConverter
    {
        protected virtual bool Inverted => false;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is ViewStates s ? s : MvxValueHelpers.IsTrue(value) != Inverted ? ViewStates.Visible : ViewStates.Gone;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => value is ViewStates s ? (s == ViewStates.Visible) != Inverted : MvxBindingConstant.UnsetValue;
    }

    public class MvxInvertedVisibilityValueConverter : MvxVisibilityValueConverter
    {
        protected override bool Inverted => true;
    }
}

namespace MvvmCross.Platforms.Android.Binding.Target
{
    public abstract class MvxAndroidTargetBinding : MvxConvertingTargetBinding
    {
        protected MvxAndroidTargetBinding(object target) : base(target) { }
    }

    /// <summary>TextView.Text; two-way on an EditText (its text changes are sent back).</summary>
    public class MvxTextViewTextTargetBinding : MvxAndroidTargetBinding
    {
        bool _subscribed;

        public MvxTextViewTextTargetBinding(TextView view) : base(view) { }

        public override Type TargetType => typeof(string);
        public override MvxBindingMode DefaultMode => Target is EditText ? MvxBindingMode.TwoWay : MvxBindingMode.OneWay;

        protected override void SetValueImpl(object target, object value)
        {
            var view = (TextView)target;
            var text = (string)value ?? string.Empty;
            if (view.Text != text) view.Text = text;
        }

        public override void SubscribeToEvents()
        {
            if (_subscribed || !(Target is TextView view)) return;
            view.AfterTextChanged += OnTextChanged;
            _subscribed = true;
        }

        void OnTextChanged(object sender, EventArgs e) => FireValueChanged(((TextView)sender).Text);

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing && _subscribed && Target is TextView view) view.AfterTextChanged -= OnTextChanged;
            _subscribed = false;
        }
    }

    /// <summary>Visible (truthy → Visible, else Gone) or Hidden (the reverse).</summary>
    public class MvxViewVisibleBinding : MvxAndroidTargetBinding
    {
        readonly bool _hidden;

        public MvxViewVisibleBinding(View view, bool hidden) : base(view) { _hidden = hidden; }

        public override Type TargetType => typeof(object);

        protected override void SetValueImpl(object target, object value)
            => ((View)target).Visibility = MvxValueHelpers.IsTrue(value) != _hidden ? ViewStates.Visible : ViewStates.Gone;
    }

    /// <summary>Visibility from a ViewStates value, or from a truthy value (Visible / Gone).</summary>
    public class MvxViewVisibilityBinding : MvxAndroidTargetBinding
    {
        public MvxViewVisibilityBinding(View view) : base(view) { }

        public override Type TargetType => typeof(object);

        protected override void SetValueImpl(object target, object value)
            => ((View)target).Visibility = value is ViewStates s ? s : MvxValueHelpers.IsTrue(value) ? ViewStates.Visible : ViewStates.Gone;
    }

    /// <summary>Click / LongClick run the bound ICommand; for Click the view is enabled while the command can execute.</summary>
    public class MvxViewClickBinding : MvxAndroidTargetBinding
    {
        readonly bool _long;
        ICommand _command;

        public MvxViewClickBinding(View view, bool longClick) : base(view)
        {
            _long = longClick;
            if (longClick) view.LongClick += OnLongClick;
            else view.Click += OnClick;
        }

        public override Type TargetType => typeof(ICommand);

        void OnClick(object sender, EventArgs e) => Run();

        void OnLongClick(object sender, View.LongClickEventArgs e) => e.Handled = Run();

        bool Run()
        {
            var command = _command;
            if (command == null || !command.CanExecute(null)) return false;
            command.Execute(null);
            return true;
        }

        protected override void SetValueImpl(object target, object value)
        {
            if (_command != null) _command.CanExecuteChanged -= OnCanExecuteChanged;
            _command = value as ICommand;
            if (_command != null) _command.CanExecuteChanged += OnCanExecuteChanged;
            RefreshEnabled();
        }

        void OnCanExecuteChanged(object sender, EventArgs e) => MvxBindingThreading.RunOnUi(RefreshEnabled);

        void RefreshEnabled()
        {
            if (!_long && Target is View view) view.Enabled = _command != null && _command.CanExecute(null);
        }

        protected override void Dispose(bool isDisposing)
        {
            if (!isDisposing) return;
            if (_command != null) _command.CanExecuteChanged -= OnCanExecuteChanged;
            _command = null;
            if (Target is View view)
            {
                if (_long) view.LongClick -= OnLongClick;
                else view.Click -= OnClick;
            }
        }
    }
}

namespace MvvmCross.Platforms.Android.Binding.BindingContext
{
    public interface IMvxLayoutInflaterHolder
    {
        LayoutInflater LayoutInflater { get; }
    }

    public class MvxSimpleLayoutInflaterHolder : IMvxLayoutInflaterHolder
    {
        readonly Func<LayoutInflater> _inflater;
        public MvxSimpleLayoutInflaterHolder(LayoutInflater inflater) : this(() => inflater) { }
        public MvxSimpleLayoutInflaterHolder(Func<LayoutInflater> inflater) { _inflater = inflater; }
        public LayoutInflater LayoutInflater => _inflater();
    }

    public interface IMvxAndroidBindingContext : IMvxBindingContext
    {
        IMvxLayoutInflaterHolder LayoutInflaterHolder { get; set; }
        View BindingInflate(int resourceId, ViewGroup viewGroup);
        View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot);
    }

    /// <summary>Inflates layouts with an inflater whose factory binds every created view to this context.</summary>
    public class MvxAndroidBindingContext : MvxBindingContext, IMvxAndroidBindingContext
    {
        readonly Context _droidContext;

        public MvxAndroidBindingContext(Context droidContext, IMvxLayoutInflaterHolder layoutInflaterHolder, object source = null) : base(source)
        {
            _droidContext = droidContext;
            LayoutInflaterHolder = layoutInflaterHolder;
        }

        public IMvxLayoutInflaterHolder LayoutInflaterHolder { get; set; }

        public View BindingInflate(int resourceId, ViewGroup viewGroup) => BindingInflate(resourceId, viewGroup, viewGroup != null);

        public virtual View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot)
        {
            var inflater = LayoutInflaterHolder?.LayoutInflater ?? LayoutInflater.From(_droidContext ?? viewGroup?.Context);
            using (MvxAndroidBindingContextHelpers.Push(this))
                return MvxBindingLayoutInflaterFactory.Inflate(inflater, resourceId, viewGroup, attachToRoot, this);
        }
    }

    public static class MvxAndroidBindingContextHelpers
    {
        [ThreadStatic] static Stack<IMvxAndroidBindingContext> _current;

        /// <summary>The binding context whose layout is being inflated on this thread (null outside inflation).</summary>
        public static IMvxAndroidBindingContext Current() => _current != null && _current.Count > 0 ? _current.Peek() : null;

        internal static IDisposable Push(IMvxAndroidBindingContext context)
        {
            (_current ??= new Stack<IMvxAndroidBindingContext>()).Push(context);
            return new PopOnDispose();
        }

        sealed class PopOnDispose : IDisposable
        {
            public void Dispose() => _current.Pop();
        }
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static View BindingInflate(this IMvxBindingContextOwner owner, int resourceId, ViewGroup viewGroup)
            => ((IMvxAndroidBindingContext)owner.BindingContext).BindingInflate(resourceId, viewGroup);

        public static View BindingInflate(this IMvxBindingContextOwner owner, int resourceId, ViewGroup viewGroup, bool attachToRoot)
            => ((IMvxAndroidBindingContext)owner.BindingContext).BindingInflate(resourceId, viewGroup, attachToRoot);
    }
}
