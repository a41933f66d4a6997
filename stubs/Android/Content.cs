// Stand-in for the Android platform, written for this project: Android.Content (Context, Intent, dialogs'
// interfaces, content resolver over local files), Android.Content.Res (Resources read from the app's values XML,
// themes, typed attribute arrays, assets) and Android.Content.PM (package info from AndroidManifest.xml).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method", LayoutInflaterService = "layout_inflater", WindowService = "window"
;
        protected Context() { }
        protected Context(IntPtr h, JniHandleOwnership t) { }
        public virtual Resources Resources => Resources.App;
        public virtual AssetManager Assets => AssetManager.App;
        public virtual Resources.Theme Theme => Resources.App.AppTheme;
        public virtual Context ApplicationContext => Application.Context;
        public virtual Context BaseContext => this;
        public virtual string PackageName => PackageManager.App.PackageName;
        public virtual PackageManager PackageManager => PackageManager.App;
        public virtual ContentResolver ContentResolver => ContentResolver.App;
        public string GetString(int resId) => Resources.GetString(resId);
        public Drawable GetDrawable(int resId) => Resources.GetDrawable(resId, Theme);
        public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs) => new TypedArray(this, set, attrs);
        /// <summary>
        /// Both defStyleAttr and defStyleRes are ignored here, so values come only from the
        /// attribute set; Android also applies the default style attribute and style resource to
        /// attributes the set leaves out.
        /// </summary>
        public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes) => new TypedArray(this, set, attrs);
        /// <summary>
        /// Only the three names above give a service in this stub and every other name gives null,
        /// whereas Android returns a manager for each of its system services and null only for
        /// unknown names.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case InputMethodService: return InputMethodManager.Instance;
                case LayoutInflaterService: return LayoutInflater.From(this);
                case WindowService: return WindowManagerImpl.Instance;
                default: return null;
            }
        }
        public virtual void StartActivity(Intent intent) => ActivityHost.StartActivity(this, intent, -1, null);
        public virtual Permission CheckSelfPermission(string permission) => ActivityHost.IsGranted(permission) ? Permission.Granted : Permission.Denied;
    }

    public class ContextWrapper : Context
    {
        Context _base;
        public ContextWrapper(Context @base) { _base = @base; }
        protected ContextWrapper(IntPtr h, JniHandleOwnership t) { }
        /// <summary>
        /// Only BaseContext uses the wrapped context here; Resources, Assets, Theme,
        /// ContentResolver and the rest still come from the shared app objects, whereas Android's
        /// ContextWrapper passes each of these calls to its base.
        /// </summary>
        public override Context BaseContext => _base ?? this;
    }

    [Flags]
    public enum ActivityFlags
    {
        NoHistory = 0x40000000, SingleTop = 0x20000000, NewTask = 0x10000000, ClearTop = 0x4000000
, ClearTask = 0x8000, GrantReadUriPermission = 1
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW", ActionGetContent = "android.intent.action.GET_CONTENT"
,
            ActionChooser = "android.intent.action.CHOOSER", ActionSendto = "android.intent.action.SENDTO",
            CategoryOpenable = "android.intent.category.OPENABLE"
, ExtraIntent = "android.intent.extra.INTENT",
            ExtraTitle = "android.intent.extra.TITLE", ExtraText = "android.intent.extra.TEXT";
        public Intent(string action) { Action = action; }
        public Intent(Context context, Type type) { SetClass(context, type); }
        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        /// <summary>The .NET class an explicit intent names (stand-in: activities are found by type).</summary>
        public Type ComponentType { get; set; }
        public ComponentName Component { get; set; }
        public ActivityFlags Flags { get; set; }
        public ISet<string> Categories { get; } = new HashSet<string>();
        public Bundle Extras { get; private set; }
        Bundle X => Extras ?? (Extras = new Bundle());
        public Intent SetType(string t) { Type = t; return this; }
        public Intent SetData(Android.Net.Uri u) { Data = u; return this; }
        public Intent SetDataAndType(Android.Net.Uri u, string t) { Data = u; Type = t; return this; }
        public Intent AddFlags(ActivityFlags f) { Flags |= f; return this; }
        public Intent SetFlags(ActivityFlags f) { Flags = f; return this; }
        public Intent AddCategory(string c) { Categories.Add(c); return this; }
        public Intent SetClass(Context context, Type type) { ComponentType = type; Component = new ComponentName(context, type); return this; }
        public Intent PutExtra(string k, string v) { X.PutString(k, v); return this; }
        public Intent PutExtra(string k, int v) { X.PutInt(k, v); return this; }
        public Intent PutExtra(string k, long v) { X.PutLong(k, v); return this; }
        public Intent PutExtra(string k, bool v) { X.PutBoolean(k, v); return this; }
        public Intent PutExtra(string k, double v) { X.PutDouble(k, v); return this; }
        public Intent PutExtra(string k, float v) { X.PutFloat(k, v); return this; }
        public Intent PutExtra(string k, string[] v) { X.PutStringArray(k, v); return this; }
        public Intent PutExtra(string k, Bundle v) { X.PutBundle(k, v); return this; }
        public Intent PutExtra(string k, IParcelable v) { X.PutParcelable(k, v); return this; }
        public bool HasExtra(string k) => Extras?.ContainsKey(k) == true;
        public string GetStringExtra(string k) => Extras?.GetString(k);
        public int GetIntExtra(string k, int d) => Extras?.GetInt(k, d) ?? d;
        public bool GetBooleanExtra(string k, bool d) => Extras?.GetBoolean(k, d) ?? d;
        public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser).PutExtra(ExtraIntent, target as IParcelable ?? new ParcelableIntent(target)).PutExtra(ExtraTitle, title);
        /// <summary>The intent a chooser wraps, or this one.</summary>
        public Intent Target => Action == ActionChooser && Extras?.GetParcelable(ExtraIntent) is ParcelableIntent p ? p.Intent : this;
        public override string ToString() => $"Intent {{ act={Action} dat={Data} typ={Type} cmp={ComponentType?.FullName} }}";
        sealed class ParcelableIntent : Java.Lang.Object, IParcelable
        {
            public ParcelableIntent(Intent i) { Intent = i; } public Intent Intent { get; }
        }
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context context, Type type) { PackageName = context?.PackageName ?? PackageManager.App.PackageName; ClassName = type.FullName; }
        public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
        public string PackageName { get; } public string ClassName { get; }
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException { public ActivityNotFoundException(string m) : base(m) { } }

    public interface IDialogInterface : IJavaObject { }
    public interface IDialogInterfaceOnClickListener : IJavaObject { }
    public interface IDialogInterfaceOnCancelListener : IJavaObject { void OnCancel(IDialogInterface dialog); }
    public interface IDialogInterfaceOnDismissListener : IJavaObject { void OnDismiss(IDialogInterface dialog); }

    public enum DialogButtonType { Negative = -2, Positive = -1 }
    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public sealed class ContentValues : Java.Lang.Object
    {
    }

    /// <summary>Content URIs map to local files: file:// URIs directly, content:// URIs through the table Insert/Register fill.</summary>
    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver App = new ContentResolver();
        static readonly Dictionary<string, string> _files = new Dictionary<string, string>();
        static int _next;
        /// <summary>Lets the host hand the app a content:// URI for a local file (e.g. a picked file).</summary>
        public static Android.Net.Uri Register(string path)
        {
            lock (_files) { var uri = Android.Net.Uri.Parse("content://stand-in.files/" + (++_next) + "/" + System.IO.Path.GetFileName(path)); _files[uri.ToString()] = path; return uri; }
        }
        public static string GetFilePath(Android.Net.Uri uri)
        {
            if (uri == null) return null;
            if (uri.Scheme == "file") return uri.Path;
            lock (_files) return _files.TryGetValue(uri.ToString(), out var p) ? p : null;
        }
        string Require(Android.Net.Uri uri) => GetFilePath(uri) ?? throw new Java.IO.FileNotFoundException("No content provider: " + uri);
        public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(Require(uri));
        public Stream OpenOutputStream(Android.Net.Uri uri) => File.Create(Require(uri));
        /// <summary>
        /// The values are ignored and no provider is called: each call yields a new number under
        /// the given URI, mapped to a fresh .jpg path in the temporary folder that is not created
        /// until the URI is opened for writing. Android instead hands the insert to the provider
        /// that owns the URI.
        /// </summary>
        public Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values)
        {
            var dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "android-media"); Directory.CreateDirectory(dir);
            var path = System.IO.Path.Combine(dir, "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".jpg");
            lock (_files) { var u = Android.Net.Uri.Parse(uri + "/" + (++_next)); _files[u.ToString()] = path; return u; }
        }
        /// <summary>
        /// The selection and its arguments are ignored, so the file behind the URI is deleted
        /// whatever they say.
        /// </summary>
        public int Delete(Android.Net.Uri uri, string where, string[] args) { var p = GetFilePath(uri); if (p == null || !File.Exists(p)) return 0; File.Delete(p); return 1; }
        public string GetType(Android.Net.Uri uri) => Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(System.IO.Path.GetExtension(GetFilePath(uri) ?? "").TrimStart('.'));
        /// <summary>
        /// Projection, selection and sort order are ignored, and the cursor always has one row with
        /// display name, size and _data columns; Android's cursor has only the projected columns
        /// that the provider serves.
        /// </summary>
        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            var p = GetFilePath(uri);
            if (p == null) return null;
            return new Android.Database.ListCursor(new[] { Android.Provider.OpenableColumns.DisplayName, Android.Provider.OpenableColumns.Size, "_data" },
                new[] { new object[] { System.IO.Path.GetFileName(p), File.Exists(p) ? new FileInfo(p).Length : 0L, p } });
        }
    }
}

namespace Android.Database
{
    public interface ICursor : IJavaObject
    {
bool MoveToFirst();
        int GetColumnIndex(string name); string GetString(int i);
void Close();
    }
    /// <summary>A cursor over rows held in memory.</summary>
    public sealed class ListCursor : Java.Lang.Object, ICursor
    {
        readonly string[] _cols; readonly IList<object[]> _rows;
        public ListCursor(string[] columns, IList<object[]> rows) { _cols = columns; _rows = rows; }
        public int Count => _rows.Count; public int Position { get; private set; } = -1; public bool IsClosed { get; private set; }
        public bool MoveToFirst() => MoveToPosition(0);
        public bool MoveToPosition(int p) { Position = Math.Max(-1, Math.Min(p, Count)); return p >= 0 && p < Count; }
        public int GetColumnIndex(string name) => Array.IndexOf(_cols, name);
        object V(int i) => _rows[Position][i];
        public string GetString(int i) => V(i)?.ToString();
        public void Close() => IsClosed = true;
    }
}

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }
    public enum ScreenOrientation { Portrait = 1 }

    public class PackageInfo : Java.Lang.Object { public string PackageName; public string VersionName; public int VersionCode; }

    /// <summary>Package facts come from the app's AndroidManifest.xml (package, versionName, versionCode) when it is found.</summary>
    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureCamera = "android.hardware.camera", FeatureCameraAny = "android.hardware.camera.any";
        internal static readonly PackageManager App = new PackageManager();
        XElement _manifest; bool _read;
        XElement Manifest
        {
            get
            {
                if (_read) return _manifest;
                _read = true;
                var res = ResourceIdManager.ResourcesPath;
                foreach (var p in new[] { res == null ? null : System.IO.Path.Combine(res, "..", "AndroidManifest.xml"), res == null ? null : System.IO.Path.Combine(res, "..", "Properties", "AndroidManifest.xml"), System.IO.Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml") })
                    if (p != null && File.Exists(p)) { _manifest = XDocument.Load(p).Root; break; }
                return _manifest;
            }
        }
        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        internal string Theme => (string)Manifest?.Element("application")?.Attribute(A + "theme");
        public string PackageName => (string)Manifest?.Attribute("package") ?? ResourceIdManager.ResourceType?.Namespace?.ToLowerInvariant() ?? "app";
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            // The package name and flags are ignored and this app's info is always returned,
            // whereas Android throws NameNotFoundException for a package that is not installed.
            int.TryParse((string)Manifest?.Attribute(A + "versionCode"), out var code);
            return new PackageInfo { PackageName = PackageName, VersionName = (string)Manifest?.Attribute(A + "versionName") ?? "1.0", VersionCode = code };
        }
        /// <summary>Device features; the host may change the set (the camera is present by default).</summary>
        public static ISet<string> Features { get; } = new HashSet<string> { FeatureCamera, FeatureCameraAny };
        public bool HasSystemFeature(string name) => Features.Contains(name);
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        /// <summary>
        /// These are fixed values, whereas Android fills the configuration from the device.
        /// </summary>
        public int DensityDpi = 160, ScreenWidthDp = 480, ScreenHeightDp = 800, SmallestScreenWidthDp = 480;
    }

    public class ColorStateList : Java.Lang.Object
    {
        readonly int[][] _states; readonly int[] _colors;
        public ColorStateList(int[][] states, int[] colors) { _states = states; _colors = colors; }
        /// <summary>
        /// The last colour is taken, whereas Android takes the colour of the empty state set, or
        /// else the first colour. The two agree when the empty state set comes last.
        /// </summary>
        public int DefaultColor => _colors.Length > 0 ? _colors[_colors.Length - 1] : 0;
        public ColorStateList WithAlpha(int alpha) => new ColorStateList(_states, _colors.Select(c => (c & 0x00FFFFFF) | (alpha << 24)).ToArray());
        public static ColorStateList ValueOf(Color color) => new ColorStateList(new[] { new int[0] }, new[] { color.ToArgb() });
    }

    public sealed class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager App = new AssetManager();
        string Path(string name) => System.IO.Path.Combine(ResourceIdManager.AssetsPath ?? System.IO.Path.Combine(AppContext.BaseDirectory, "Assets"), name ?? "");
        public bool Exists(string name) => File.Exists(Path(name));
        public Stream Open(string name) => Exists(name) ? File.OpenRead(Path(name)) : throw new Java.IO.FileNotFoundException(name);
    }

    /// <summary>Resources read through ResourceIdManager: values XML for strings/colours/dimensions/integers, blank drawables.</summary>
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources App = new Resources();
        public static Resources System { get; } = App;
        public sealed class NotFoundException : Java.Lang.RuntimeException { public NotFoundException(string m) : base(m) { } }
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();
        public Configuration Configuration { get; } = new Configuration();
        internal Theme AppTheme => _theme ?? (_theme = NewTheme());
        Theme _theme;
        public Theme NewTheme() => new Theme(this);
        static readonly Dictionary<string, string> _framework = new Dictionary<string, string>
        {
            ["color/android:white"] = "#FFFFFFFF", ["color/android:black"] = "#FF000000", ["color/android:transparent"] = "#00000000",
            ["color/android:holo_blue_bright"] = "#FF00DDFF", ["color/android:holo_green_light"] = "#FF99CC00", ["color/android:holo_orange_light"] = "#FFFFBB33",
            ["color/android:holo_red_light"] = "#FFFF4444", ["color/android:darker_gray"] = "#AAAAAA",
            ["string/android:ok"] = "OK", ["string/android:cancel"] = "Cancel", ["string/android:yes"] = "Yes", ["string/android:no"] = "No",
        };
        internal static string Value(int id)
        {
            var kind = ResourceIdManager.GetKind(id);
            if (kind == null) throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            var name = ResourceIdManager.GetName(id);
            if (name.StartsWith("android:")) return _framework.TryGetValue(kind + "/" + name, out var f) ? f : null;
            return ResourceIdManager.GetValue(id);
        }
        string Required(int id) => Value(id) ?? throw new NotFoundException(ResourceIdManager.GetKind(id) + "/" + ResourceIdManager.GetName(id) + " has no value");
        public string GetString(int id) => Required(id);
        public Color GetColor(int id) => Color.ParseColor(Required(id).Trim());
        public float GetDimension(int id) => ResourceIdManager.ParseDimension(Required(id), DisplayMetrics.Density, DisplayMetrics.ScaledDensity);
        /// <summary>
        /// Zero gives 0, and any other value gives at least 1, even a negative one. Android rounds
        /// negative values away from zero and gives -1 where the rounding would yield 0.
        /// </summary>
        public int GetDimensionPixelSize(int id) { var v = GetDimension(id); return v == 0 ? 0 : Math.Max(1, (int)(v + 0.5f)); }
        public Drawable GetDrawable(int id) => GetDrawable(id, null);
        /// <summary>
        /// The theme is ignored, and any resource that is not a #colour value gives a blank
        /// BitmapDrawable instead of a loaded image.
        /// </summary>
        public Drawable GetDrawable(int id, Theme theme)
        {
            var kind = ResourceIdManager.GetKind(id) ?? throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            var v = kind == "color" || kind == "drawable" ? Value(id) : null;
            if (v != null && v.StartsWith("#")) return new ColorDrawable(Color.ParseColor(v)) { Name = ResourceIdManager.GetName(id) };
            return new BitmapDrawable { Name = ResourceIdManager.GetName(id) };
        }
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            var prefix = defPackage == "android" ? "android:" : "";
            var id = ResourceIdManager.GetId(defType, prefix + name);
            return id != 0 && (prefix.Length == 0 || Value(id) != null) ? id : 0;
        }
        /// <summary>A theme resolves attributes through the app's style (styles.xml items), else AppCompat-like defaults.</summary>
        public sealed class Theme : Java.Lang.Object
        {
            readonly Resources _r;
            internal Theme(Resources r) { _r = r; }
            /// <summary>The style name the theme reads items from (set from the activity/application Theme attribute).</summary>
            public string StyleName { get; set; }
            static readonly Dictionary<string, string> _defaults = new Dictionary<string, string>
            {
                ["colorAccent"] = "#FFFF4081", ["colorPrimary"] = "#FF3F51B5", ["colorPrimaryDark"] = "#FF303F9F", ["colorForeground"] = "#FF000000",
                ["colorForegroundInverse"] = "#FFFFFFFF", ["windowBackground"] = "#FFFAFAFA", ["textColorPrimary"] = "#DE000000", ["textColorSecondary"] = "#8A000000",
                ["colorControlNormal"] = "#8A000000", ["colorBackground"] = "#FFFAFAFA",
            };
            /// <summary>
            /// The force flag is ignored and the style replaces the theme's style name, whereas
            /// Android layers the style's items onto those the theme already holds.
            /// </summary>
            public void ApplyStyle(int resId, bool force) => StyleName = ResourceIdManager.GetEntryName(resId) ?? StyleName;
            /// <summary>
            /// resolveRefs is ignored: a value starting with @ or ? gives its resource ID as a
            /// reference and is never followed to the value it names.
            /// </summary>
            public bool ResolveAttribute(int resid, TypedValue outValue, bool resolveRefs)
            {
                var name = ResourceIdManager.GetEntryName(resid);
                if (name == null) return false;
                var v = StyleItem(name);
                if (v == null && _defaults.TryGetValue(name, out var d)) v = d;
                if (v == null) return false;
                outValue.String = v;
                if (v.StartsWith("@") || v.StartsWith("?")) { outValue.ResourceId = ResourceIdManager.Resolve(v); outValue.Type = DataType.Reference; }
                else
                {
                    outValue.ResourceId = ResourceIdManager.Define("color", "theme_" + name, v);
                    if (v.StartsWith("#")) { outValue.Data = Color.ParseColor(v).ToArgb(); outValue.Type = DataType.IntColorArgb8; }
                    else outValue.Type = DataType.String;
                }
                return true;
            }
            string StyleItem(string attr)
            {
                for (var style = StyleName; !string.IsNullOrEmpty(style);)
                {
                    var e = ResourceIdManager.GetStyle(style);
                    if (e == null) break;
                    var item = e.Elements("item").FirstOrDefault(i => ((string)i.Attribute("name"))?.Split(':').Last() == attr);
                    if (item != null) return item.Value.Trim();
                    style = (string)e.Attribute("parent") ?? (style.Contains('.') ? style.Substring(0, style.LastIndexOf('.')) : null);
                    if (style != null && style.StartsWith("@style/")) style = style.Substring(7);
                }
                return null;
            }
        }
    }

    /// <summary>Attribute values for a styleable: each index's attribute id gives its name, looked up in the view's XML attributes.</summary>
    public class TypedArray : Java.Lang.Object
    {
        readonly Context _ctx; readonly IAttributeSet _set; readonly int[] _attrs;
        internal TypedArray(Context ctx, IAttributeSet set, int[] attrs) { _ctx = ctx; _set = set; _attrs = attrs ?? new int[0]; }
        /// <summary>
        /// This does nothing, so the array can still be read afterwards, whereas Android throws on
        /// use after recycling.
        /// </summary>
        public void Recycle() { }
        string Raw(int index)
        {
            if (_set == null || index < 0 || index >= _attrs.Length) return null;
            var name = ResourceIdManager.GetEntryName(_attrs[index]);
            return name == null ? null : _set.GetAttributeValue(null, name);
        }
        string Resolved(int index)
        {
            var raw = Raw(index);
            if (raw != null && raw.StartsWith("@") && raw.Contains('/')) { var id = ResourceIdManager.Resolve(raw); var v = id == 0 ? null : Resources.Value(id); return v ?? raw; }
            return raw;
        }
        public string GetString(int index) => Resolved(index);
        public bool GetBoolean(int index, bool def) { var s = Resolved(index); return s == null ? def : s == "true"; }
        public int GetInt(int index, int def)
        {
            var s = Resolved(index); if (s == null) return def;
            if (int.TryParse(s, out var i)) return i;
            if (s.StartsWith("0x") && int.TryParse(s.Substring(2), global::System.Globalization.NumberStyles.HexNumber, null, out i)) return i;
            return ResourceIdManager.GetAttrEnumValue(ResourceIdManager.GetEntryName(_attrs[index]), s) ?? def;
        }
        public int GetInteger(int index, int def) => GetInt(index, def);
        public float GetFraction(int index, int @base, int pbase, float def)
        {
            var s = Resolved(index); if (s == null) return def;
            var p = s.EndsWith("%p") ? pbase : @base; s = s.TrimEnd('p').TrimEnd('%');
            return float.TryParse(s, global::System.Globalization.NumberStyles.Float, global::System.Globalization.CultureInfo.InvariantCulture, out var f) ? f / 100f * p : def;
        }
        public Color GetColor(int index, int def) { var s = Resolved(index); try { return s != null && s.StartsWith("#") ? Color.ParseColor(s) : new Color(def); } catch { return new Color(def); } }
        float Dim(int index, float def) { var s = Resolved(index); var m = _ctx?.Resources.DisplayMetrics ?? Resources.App.DisplayMetrics; return s != null && s.Length > 0 && (char.IsDigit(s[0]) || s[0] == '-' || s[0] == '.') ? ResourceIdManager.ParseDimension(s, m.Density, m.ScaledDensity) : def; }
        public float GetDimension(int index, float def) => Dim(index, def);
        /// <summary>
        /// This is plain rounding, so 0.3 px gives 0, whereas Android gives at least 1 pixel for a
        /// nonzero value.
        /// </summary>
        public int GetDimensionPixelSize(int index, int def) { var v = Dim(index, float.NaN); return float.IsNaN(v) ? def : (int)(v + 0.5f); }
        public int GetLayoutDimension(int index, int def)
        {
            var s = Resolved(index);
            if (s == "match_parent" || s == "fill_parent") return -1; if (s == "wrap_content") return -2;
            return GetDimensionPixelSize(index, def);
        }
        public Drawable GetDrawable(int index)
        {
            var s = Raw(index); if (s == null) return null;
            if (s.StartsWith("#")) return new ColorDrawable(Color.ParseColor(s));
            var id = ResourceIdManager.Resolve(s);
            return id == 0 ? null : (_ctx?.Resources ?? Resources.App).GetDrawable(id);
        }
    }
}
