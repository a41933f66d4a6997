/*
 * Loads a view-model string into WebViewEx.Html through a one-way "Html" binding that Register
 * adds for that view type.
 */
using System;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Platforms.Android.Binding.Target;

namespace Syvatec.Droid.Bindings
{
    public class WebViewHtmlBinding : MvxAndroidTargetBinding
    {
        private readonly WebViewEx _webView;

        public WebViewHtmlBinding(WebViewEx webView)
            : base(webView)
        {
            _webView = webView;
        }

        public static void Register(IMvxTargetBindingFactoryRegistry registry)
        {
            registry.RegisterFactory(
                new MvxCustomBindingFactory<WebViewEx>("Html", webView => new WebViewHtmlBinding(webView)));
        }

        #region implemented abstract members of MvxTargetBinding

        public override Type TargetType => typeof(string);

        /// <summary>
        /// No events are subscribed, so content only moves from the view model to the view.
        /// </summary>
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        #endregion

        #region Overrides of MvxBaseTargetBinding

        protected override void SetValueImpl(object target, object value)
        {
            // A null or non-string value is dropped, so the web view keeps its previous Html.
            if (value is string)
            {
                var value1 = (string)value;
                var webView = (WebViewEx)target;
                try
                {
                    webView.Html = value1;
                }
                catch (Exception ex)
                {
                    // Logs the message, then rethrows with "throw;" to keep the original stack
                    // trace.
                    LogEx.Error(ex.Message);
                    throw;
                }
            }
        }

        #endregion
    }
}
