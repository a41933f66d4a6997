// Stand-in for the Android platform, written for this project: Android.Webkit (a WebView keeps the HTML or URL it was
// given), Android.Net.Uri, Android.Provider, Android.Media, and the third-party parts the app uses:
// Plugin.CurrentActivity (follows the current activity) and Square.Picasso (loads complete at once with a blank bitmap).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Webkit
{
    public class WebView : AbsoluteLayout
    {
        public WebView(Context context) : base(context) { }
        public WebView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public WebView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected WebView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        /// <summary>The HTML last loaded (LoadData/LoadDataWithBaseURL), or null after LoadUrl.</summary>
        public string LoadedData { get; private set; }
        public string BaseUrl { get; private set; }
        public string Url { get; private set; }
        public string MimeType { get; private set; }
        public WebViewClient WebViewClient { get; private set; }
        public virtual void LoadUrl(string url) { Url = url; LoadedData = null; Loaded(); }
        public virtual void LoadData(string data, string mimeType, string encoding) { LoadedData = data; MimeType = mimeType; Url = "data:"; Loaded(); }
        public virtual void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl) { BaseUrl = baseUrl; LoadedData = data; MimeType = mimeType; Url = baseUrl; Loaded(); }
        void Loaded() { var c = WebViewClient; var u = Url; if (c != null) Post(() => { c.OnPageStarted(this, u, null); c.OnPageFinished(this, u); }); }
        /// <summary>
        /// Does nothing here; a real WebView reloads the current page.
        /// </summary>
        public void Reload() { }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
    }

    public class MimeTypeMap : Java.Lang.Object
    {
        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();
        static readonly Dictionary<string, string> _types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["pdf"] = "application/pdf", ["jpg"] = "image/jpeg", ["jpeg"] = "image/jpeg", ["png"] = "image/png", ["gif"] = "image/gif", ["bmp"] = "image/bmp",
            ["txt"] = "text/plain", ["html"] = "text/html", ["htm"] = "text/html", ["xml"] = "text/xml", ["csv"] = "text/csv", ["json"] = "application/json",
            ["doc"] = "application/msword", ["docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            ["xls"] = "application/vnd.ms-excel", ["xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            ["zip"] = "application/zip", ["mp4"] = "video/mp4", ["mp3"] = "audio/mpeg", ["webp"] = "image/webp",
        };
        /// <summary>
        /// Knows only the extensions listed above and gives null for any other, while the device's
        /// table covers many more types.
        /// </summary>
        public string GetMimeTypeFromExtension(string extension) => extension != null && _types.TryGetValue(extension, out var t) ? t : null;
        /// <summary>The extension of a URL's last path segment ("" when there is none), as the device computes it.</summary>
        public static string GetFileExtensionFromUrl(string url)
        {
            if (string.IsNullOrEmpty(url)) return "";
            var u = url.Split('#')[0].Split('?')[0];
            var name = u.Substring(u.LastIndexOf('/') + 1);
            var dot = name.LastIndexOf('.');
            return dot >= 0 && System.Text.RegularExpressions.Regex.IsMatch(name, @"^[a-zA-Z_0-9\.\-\(\)\%]+$") ? name.Substring(dot + 1) : "";
        }
    }
}

namespace Android.Widget
{
    public class AbsoluteLayout : ViewGroup
    {
        public AbsoluteLayout(Context context) : base(context) { }
        public AbsoluteLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AbsoluteLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AbsoluteLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object, IParcelable
    {
        readonly System.Uri _u; readonly string _s;
        Uri(string s) { _s = s; System.Uri.TryCreate(s, UriKind.Absolute, out _u); }
        public static Uri Parse(string uriString) => new Uri(uriString ?? throw new Java.Lang.NullPointerException("uriString"));
        public string Scheme => _u?.Scheme ?? (_s.Contains(':') ? _s.Substring(0, _s.IndexOf(':')) : null);
        public string Path => _u != null ? System.Uri.UnescapeDataString(_u.AbsolutePath) : _s;
        public IList<string> PathSegments => Path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        public string LastPathSegment => PathSegments.LastOrDefault();
        public override string ToString() => _s;
        public override bool Equals(object obj) => obj is Uri u && u._s == _s;
        public override int GetHashCode() => _s.GetHashCode();
    }
}

namespace Android.Provider
{
    public static class OpenableColumns { public const string DisplayName = "_display_name", Size = "_size"; }
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE", ExtraOutput = "output";
        public static class Images
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/images/media");
            }
        }
    }
}

// Namespaces the app's files import without using a type from them.
namespace Android.Media { public sealed class ExifInterface : Java.Lang.Object { } }
namespace Android.OS.Storage { public sealed class StorageManager : Java.Lang.Object { } }
namespace Android.InputMethodServices { public sealed class KeyboardView : Java.Lang.Object { } }
namespace Android.Accounts { public sealed class AccountManager : Java.Lang.Object { } }
namespace Android.Preferences { public static class PreferenceManager { } }
namespace Android.Preference { public sealed class Preference : Java.Lang.Object { } }

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity { Activity Activity { get; set; } }

    /// <summary>Follows the current activity: the app sets it from its lifecycle callbacks.</summary>
    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImpl();
        sealed class CurrentActivityImpl : ICurrentActivity
        {
            WeakReference<Activity> _a;
            public Activity Activity { get => _a != null && _a.TryGetTarget(out var a) ? a : null; set { _a = value == null ? null : new WeakReference<Activity>(value); } }
        }
    }
}

namespace Square.Picasso
{
    public interface ICallback : IJavaObject { void OnSuccess(); void OnError(); }
    public interface ITransformation : IJavaObject { Bitmap Transform(Bitmap source); string Key { get; } }

    /// <summary>Image loading completes at once: the target gets a blank bitmap (run through the transformations) and the callback is told of success.</summary>
    public sealed class Picasso : Java.Lang.Object
    {
        static readonly Picasso _instance = new Picasso();
        public static Picasso With(Context context) => _instance;
        public RequestCreator Load(string path) => new RequestCreator(path);
        public RequestCreator Load(int resourceId) => new RequestCreator("res:" + resourceId);
        /// <summary>
        /// Does nothing in this stub, where every load has already finished; real Picasso cancels a
        /// pending load for the view.
        /// </summary>
        public void CancelRequest(ImageView view) { }
    }
    public sealed class RequestCreator : Java.Lang.Object
    {
        readonly string _path; readonly List<ITransformation> _transforms = new List<ITransformation>(); int _w = 1, _h = 1;
        internal RequestCreator(string path) { _path = path; }
        public RequestCreator Resize(int targetWidth, int targetHeight) { _w = Math.Max(1, targetWidth); _h = Math.Max(1, targetHeight); return this; }
        /// <summary>
        /// Both return the request unchanged, so no cropping or fitting is applied; real Picasso
        /// scales the image to the resize target.
        /// </summary>
        public RequestCreator CenterCrop() => this; public RequestCreator CenterInside() => this;
        public RequestCreator OnlyScaleDown() => this;
        public RequestCreator Transform(ITransformation t) { _transforms.Add(t); return this; }
        Bitmap Decode() { var b = Bitmap.CreateBitmap(_w, _h, Bitmap.Config.Argb8888); foreach (var t in _transforms) b = t.Transform(b); return b; }
        public void Into(ImageView target) => Into(target, null);
        public void Into(ImageView target, ICallback callback)
        {
            if (string.IsNullOrEmpty(_path)) { target.SetImageDrawable(null); callback?.OnError(); return; }
            // Sets a blank bitmap at once on the calling thread and reports success. Real Picasso
            // fetches and decodes the image in the background and calls back later.
            target.SetImageDrawable(new BitmapDrawable(target.Resources, Decode()) { Name = _path });
            callback?.OnSuccess();
        }
    }
}
