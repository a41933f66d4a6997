/*
 * Shows the Html string in a dialog through a WebViewEx. Html is saved to the instance state under
 * "html" and read back when the fragment is recreated.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Syvatec.Droid.Fragments
{
	internal class WebMessageDialogFragment : DialogFragment
	{
		public string Html { get; set; }

		public override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);
			outState.PutString("html", Html);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);
			// An Html value set before showing takes priority. The saved copy is used only when
			// Html is null, as on a fresh instance recreated by the system.
			if (savedInstanceState != null && Html == null)
				Html = savedInstanceState.GetString("html");

			View v = inflater.Inflate(Resource.Layout.view_webmessage, container, false);

            var web = v.FindViewById<WebViewEx>(Resource.Id.web);
            web.Html = Html;

            return v;
		}
	}
}
