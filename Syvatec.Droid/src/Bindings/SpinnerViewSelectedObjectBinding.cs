/*
 * Exposes a SpinnerView's selected object to MvvmCross as a two-way target property named
 * "MvxSelectedObject". Register adds a factory that builds one binding per spinner.
 * SubscribeToEvents hooks the spinner's change event so that user selections flow back through
 * FireValueChanged, and Dispose unhooks it again. SetValueImpl pushes source values into the
 * spinner. TargetType is worked out from the spinner's current primitive each time it is read.
 */
using System;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Platforms.Android.Binding.Target;
using Syvatec.Core.Rest.Objects;

namespace Syvatec.Droid.Bindings
{
    /// <summary>
    /// Two-way binding of a spinner's selected value, typed by the spinner's primitive.
    /// </summary>
    public class SpinnerViewSelectedObjectBinding : MvxAndroidTargetBinding
    {
        /// <summary>
        /// Kept alongside the base Target so that the event handler and TargetType can reach the
        /// spinner without a cast.
        /// </summary>
        private readonly SpinnerView _spinner;

        public SpinnerViewSelectedObjectBinding(SpinnerView spinner) : base(spinner)
        {
            _spinner = spinner;
        }

        public static void Register(IMvxTargetBindingFactoryRegistry registry)
        {
            // Layouts use the name "MvxSelectedObject" to address this property on a SpinnerView.
            registry.RegisterFactory(
                new MvxCustomBindingFactory<SpinnerView>("MvxSelectedObject", spinner => new SpinnerViewSelectedObjectBinding(spinner)));
        }

        #region implemented abstract members of MvxTargetBinding

        public override Type TargetType
        {
            get
            {
                // Numeric and counter primitives bind as int?; every other primitive binds as
                // string.
                switch (_spinner.Primitive)
                {
                    case jsonModelviewProp.EModelviewPropPrimitive.url:
                    case jsonModelviewProp.EModelviewPropPrimitive.image:
                        return typeof(string);
                    case jsonModelviewProp.EModelviewPropPrimitive.@decimal:
                    case jsonModelviewProp.EModelviewPropPrimitive.counter:
                        return typeof(int?);
                    default:
                        return typeof(string);
                }
            }
        }

        public override MvxBindingMode DefaultMode => MvxBindingMode.TwoWay;

        public override void SubscribeToEvents()
        {
            // The handler is attached here rather than in the constructor, and Dispose removes the
            // same handler.
            _spinner.SelectedObjectChanged += SelectedObjectChanged;
        }

        private void SelectedObjectChanged(object sender, EventArgs e)
        {
            // The spinner's value is read after the change, so the source receives whatever
            // SelectedObject now holds.
            FireValueChanged(_spinner.SelectedObject);
        }

        protected override void Dispose(bool isDisposing)
        {
            // The handler is removed only on a managed dispose, which stops the spinner from
            // calling into a disposed binding.
            if (isDisposing && _spinner != null)
            {
                _spinner.SelectedObjectChanged -= SelectedObjectChanged;
            }

            base.Dispose(isDisposing);
        }

        #endregion

        #region Overrides of MvxBaseTargetBinding

        protected override void SetValueImpl(object target, object value)
        {
            // The value is assigned without conversion, so its type must match what the spinner
            // expects for its primitive.
            if (target is SpinnerView item)
                item.SelectedObject = value;
        }

        #endregion
    }
}
