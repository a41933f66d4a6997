/*
 * Binds the SelectedObjects array of a MultiAutoCompleteTextViewEx to a DynamicObject[] in the
 * view model, two-way by default. Register makes a "SelectedObjects" binding on that view type
 * create this class. The view's SelectedObjectsChanged event, hooked in SubscribeToEvents, sends
 * the current array to the model. SetValueImpl assigns an array coming from the model, and Dispose
 * detaches the handler.
 */
using System;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Platforms.Android.Binding.Target;
using Syvatec.Core.ViewModels;

namespace Syvatec.Droid.Bindings
{
    public class MultiAutoCompleteTextViewBinding : MvxAndroidTargetBinding
    {
        private readonly MultiAutoCompleteTextViewEx _multiAutoCompleteTextView;

        public MultiAutoCompleteTextViewBinding(MultiAutoCompleteTextViewEx multiAutoCompleteTextView) : base(multiAutoCompleteTextView)
        {
            _multiAutoCompleteTextView = multiAutoCompleteTextView;
        }

        public static void Register(IMvxTargetBindingFactoryRegistry registry)
        {
            registry.RegisterFactory(
                new MvxCustomBindingFactory<MultiAutoCompleteTextViewEx>("SelectedObjects", multiAutoCompleteTextView => new MultiAutoCompleteTextViewBinding(multiAutoCompleteTextView)));
        }

        #region implemented abstract members of MvxTargetBinding

        public override Type TargetType => typeof(DynamicObject[]);

        public override MvxBindingMode DefaultMode => MvxBindingMode.TwoWay;

        public override void SubscribeToEvents()
        {
            _multiAutoCompleteTextView.SelectedObjectsChanged += SelectedObjectsChanged;
        }

        private void SelectedObjectsChanged(object sender, EventArgs e)
        {
            // Sends the view's whole current array, not only the item that changed.
            FireValueChanged(_multiAutoCompleteTextView.SelectedObjects);
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing && _multiAutoCompleteTextView != null)
            {
                _multiAutoCompleteTextView.SelectedObjectsChanged -= SelectedObjectsChanged;
            }

            base.Dispose(isDisposing);
        }

        #endregion

        #region Overrides of MvxBaseTargetBinding

        protected override void SetValueImpl(object target, object value)
        {
            // The cast accepts null, which is assigned as is; any type other than DynamicObject[]
            // throws InvalidCastException.
            var newValue = (DynamicObject[])value;
            ((MultiAutoCompleteTextViewEx)target).SelectedObjects = newValue;
        }

        #endregion
    }
}
