/*
 * Shows a view-model string as the Error text of an ExpansionPanelView through a one-way "Error"
 * binding registered for that view type.
 */
using System;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Platforms.Android.Binding.Target;
using Syvatec.Droid.MaterialDesign.ExpansionPanel;

namespace Syvatec.Droid.Bindings
{
    public class ExpansionPanelViewErrorBinding : MvxAndroidTargetBinding
    {
        private readonly ExpansionPanelView _panel;

        public ExpansionPanelViewErrorBinding(ExpansionPanelView listView)
            : base(listView)
        {
            _panel = listView;
        }

        public static void Register(IMvxTargetBindingFactoryRegistry registry)
        {
            registry.RegisterFactory(
                new MvxCustomBindingFactory<ExpansionPanelView>("Error", panel => new ExpansionPanelViewErrorBinding(panel)));
        }

        #region implemented abstract members of MvxTargetBinding

        public override Type TargetType => typeof(string);

        /// <summary>
        /// Nothing is subscribed on the panel, so edits never flow back to the view model.
        /// </summary>
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        #endregion

        #region Overrides of MvxBaseTargetBinding

        protected override void SetValueImpl(object target, object value)
        {
            // A null or non-string value is ignored, so the panel keeps whatever Error text it had
            // before.
            if (value is string)
            {
                var value1 = (string)value;
                var panel = (ExpansionPanelView)target;
                try
                {
                    panel.Error = value1;
                }
                catch (Exception ex)
                {
                    // Logged first, then rethrown unchanged with "throw;" so the caller still sees
                    // the failure with its original stack trace.
                    LogEx.Error(ex.Message);
                    throw;
                }
            }
        }

        #endregion
    }
}
