/*
 * Pushes a boolean from the view model into ChatMessageLayout.IsFirst through a one-way "IsFirst"
 * binding that Register adds to the factory registry.
 */
using System;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Platforms.Android.Binding.Target;

namespace Syvatec.Droid.Bindings
{
    public class ChatMessageLayoutIsFirstBinding : MvxAndroidTargetBinding
    {
        private readonly ChatMessageLayout _chatLayout;

        public ChatMessageLayoutIsFirstBinding(ChatMessageLayout chatLayout)
            : base(chatLayout)
        {
            _chatLayout = chatLayout;
        }

        public static void Register(IMvxTargetBindingFactoryRegistry registry)
        {
            registry.RegisterFactory(
                new MvxCustomBindingFactory<ChatMessageLayout>("IsFirst", chatLayout => new ChatMessageLayoutIsFirstBinding(chatLayout)));
        }

        #region implemented abstract members of MvxTargetBinding

        /// <summary>
        /// There is no event subscription, so changes flow only from the view model to the layout.
        /// </summary>
        public override Type TargetType => typeof(bool);

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        #endregion

        #region Overrides of MvxBaseTargetBinding

        protected override void SetValueImpl(object target, object value)
        {
            // Null or non-bool values are skipped, so IsFirst keeps its previous value.
            if (value is bool)
            {
                var value1 = (bool)value;
                var chatLayout = (ChatMessageLayout)target;
                try
                {
                    chatLayout.IsFirst = value1;
                }
                catch (Exception ex)
                {
                    // The message is logged and the exception is rethrown with "throw;", which
                    // keeps its original stack trace for the binding engine.
                    LogEx.Error(ex.Message);
                    throw;
                }
            }
        }

        #endregion
    }
}
