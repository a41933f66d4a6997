/*
 * Provides a WebView with a white background that renders HTML set through Html against a base URL
 * built from the configured server host. Init builds the base URL once, and every Html assignment
 * reloads the page.
 */
using System.Text;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Webkit;
using MvvmCross;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Services.DataStore;

namespace Syvatec.Droid
{
    public class WebViewEx : WebView
    {
        #region Constructors

        public WebViewEx(Context context) : base(context)
        {
            Init();
        }

        public WebViewEx(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public WebViewEx(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public WebViewEx(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        private void Init()
        {
            SetBackgroundColor(Color.White);

            ConnectionItem connection = Mvx.Resolve<ISyvatecService>().Connection;
            // The scheme follows the connection's IsSecure flag, and the host has no path
            // appended.
            _baseUrl = connection.IsSecure ? $"https://{connection.SyvatecHost}" : $"http://{connection.SyvatecHost}";
        }

        #endregion

        #region Properties
        private string _baseUrl;
        private string _html;

        public string Html
        {
            get { return _html; }
            set
            {
                _html = value;
                // The string is re-encoded with Encoding.Default and decoded as UTF-8. Relative
                // links in the HTML resolve against _baseUrl, and the history entry is
                // about:blank.
                LoadDataWithBaseURL(_baseUrl, Encoding.UTF8.GetString(Encoding.Default.GetBytes(_html)), "text/html", "utf-8", "about:blank");
                Reload();
            }
        }
        #endregion 
    }
}
