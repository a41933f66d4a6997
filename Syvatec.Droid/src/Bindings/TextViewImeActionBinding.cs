/*
 * Runs a bound view-model command when the user triggers the keyboard action key on a TextView,
 * such as Done or Send. Register adds an "ImeAction" factory. The constructor hooks EditorAction
 * immediately, SetValueImpl stores the command that the handler later executes, and Dispose
 * unhooks the handler.
 */
using System;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Platforms.Android.Binding.Target;

namespace Syvatec.Droid.Bindings
{
    /// <summary>
    /// Custom binding to handle the action performed on the softinput keyboard.
    /// </summary>
    public class TextViewImeActionBinding : MvxAndroidTargetBinding
    {
        /// <summary>
        /// Null until the view model supplies an ICommand; while it is null, editor actions are
        /// consumed with no effect.
        /// </summary>
        private System.Windows.Input.ICommand command;
        protected TextView TextView => Target as TextView;

        public static void Register(IMvxTargetBindingFactoryRegistry registry)
        {
            registry.RegisterFactory(new MvxCustomBindingFactory<TextView>("ImeAction", view => new TextViewImeActionBinding(view)));
        }

        public TextViewImeActionBinding(TextView view) : base(view)
        {
            // With no view there is nothing to hook, so the binding stays inert.
            if (view == null)
            {
                LogEx.Error("TextViewImeActionBinding : view is null");
                return;
            }

            view.EditorAction += ViewOnEditorAction;
        }

        private void ViewOnEditorAction(object sender, TextView.EditorActionEventArgs args)
        {
            // Shift plus the action key is left unhandled, so the TextView applies its default
            // handling instead.
            if (args.Event != null && args.Event.IsShiftPressed)
            {
                args.Handled = false;
                return;
            }

            args.Handled = true;

            if (command == null)
                return;

            // A hardware key sends both Down and Up events, and only Down runs the command, so one
            // press runs it once. A null Event, which the soft keyboard gives, also runs it.
            if (args.Event != null && args.Event.Action != KeyEventActions.Down)
                return;

            command.Execute(null);
        }

        public override Type TargetType => typeof(System.Windows.Input.ICommand);

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        protected override void SetValueImpl(object target, object value)
        {
            command = value as System.Windows.Input.ICommand;
            if (command == null)
                LogEx.Error($"viewmodel target is not an ICommand: {value?.GetType()}");
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                var editText = TextView;
                if (editText != null)
                { 
                    editText.EditorAction -= ViewOnEditorAction;
                }
            }
            
            base.Dispose(isDisposing);
        }
    }
}
