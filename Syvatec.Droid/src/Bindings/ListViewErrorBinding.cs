/*
 * Binds a view-model string to the Error property of a ListViewEx through a one-way "Error"
 * binding that Register adds for that view type.
 */
using System;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Platforms.Android.Binding.Target;

namespace Syvatec.Droid.Bindings
{
    public class ListViewErrorBinding : MvxAndroidTargetBinding
    {
        private readonly ListViewEx _listView;

        public ListViewErrorBinding(ListViewEx listView)
            : base(listView)
        {
            _listView = listView;
        }

        public static void Register(IMvxTargetBindingFactoryRegistry registry)
        {
            registry.RegisterFactory(
                new MvxCustomBindingFactory<ListViewEx>("Error", listView => new ListViewErrorBinding(listView)));
        }

        #region implemented abstract members of MvxTargetBinding

        public override Type TargetType => typeof(string);

        /// <summary>
        /// No event hookup exists, so values travel only from the view model to the list.
        /// </summary>
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        #endregion

        #region Overrides of MvxBaseTargetBinding

        protected override void SetValueImpl(object target, object value)
        {
            // Only strings are applied; null or other types leave the current Error unchanged.
            if (value is string)
            {
                var value1 = (string)value;
                var listView = (ListViewEx)target;
                try
                {
                    listView.Error = value1;
                }
                catch (Exception ex)
                {
                    // Logs, then rethrows with "throw;", keeping the original stack trace.
                    LogEx.Error(ex.Message);
                    throw;
                }
            }
        }

        #endregion
    }
}
