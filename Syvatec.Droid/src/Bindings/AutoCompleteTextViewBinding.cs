/*
 * Connects the SelectedObject property of an AutoCompleteTextViewEx to a view-model DynamicObject,
 * two-way by default. Register adds a factory so that a "SelectedObject" binding on that view type
 * builds this class. Changes made in the view reach the model through the SelectedObjectChanged
 * handler hooked in SubscribeToEvents, which forwards the view's current SelectedObject. Values
 * coming from the model are written back by SetValueImpl, and Dispose removes the handler.
 */
using System;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Platforms.Android.Binding.Target;
using Syvatec.Core.ViewModels;

namespace Syvatec.Droid.Bindings
{
    public class AutoCompleteTextViewBinding : MvxAndroidTargetBinding
    {
        private readonly AutoCompleteTextViewEx _autoCompleteTextView;

        public AutoCompleteTextViewBinding(AutoCompleteTextViewEx autoCompleteTextView) : base(autoCompleteTextView)
        {
            _autoCompleteTextView = autoCompleteTextView;
        }

        public static void Register(IMvxTargetBindingFactoryRegistry registry)
        {
            registry.RegisterFactory(
                new MvxCustomBindingFactory<AutoCompleteTextViewEx>("SelectedObject", autoCompleteTextView => new AutoCompleteTextViewBinding(autoCompleteTextView)));
        }

        #region implemented abstract members of MvxTargetBinding

        public override Type TargetType => typeof(DynamicObject);

        public override MvxBindingMode DefaultMode => MvxBindingMode.TwoWay;

        public override void SubscribeToEvents()
        {
            _autoCompleteTextView.SelectedObjectChanged += SelectedObjectChanged;
        }

        private void SelectedObjectChanged(object sender, EventArgs e)
        {
            FireValueChanged(_autoCompleteTextView.SelectedObject);
        }

        /// <summary>
        /// Unhooks the handler so the view stops calling into this binding once it is disposed; the
        /// null check covers a binding built without a view.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing && _autoCompleteTextView != null)
            {
                _autoCompleteTextView.SelectedObjectChanged -= SelectedObjectChanged;
            }

            base.Dispose(isDisposing);
        }

        #endregion

        #region Overrides of MvxBaseTargetBinding

        protected override void SetValueImpl(object target, object value)
        {
            // A null value passes the cast and clears the selection; a value of any other type
            // throws InvalidCastException.
            var newValue = (DynamicObject)value;
            ((AutoCompleteTextViewEx)target).SelectedObject = newValue;
        }

        #endregion
    }
}
