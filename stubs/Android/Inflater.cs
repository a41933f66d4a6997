// Stand-in for the Android platform, written for this project: LayoutInflater (reads the app's layout XML, creates
// each element's view through its (Context, IAttributeSet) constructor, hands attributes on through IAttributeSet,
// supports merge/include and factory hooks) and Android.Util.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public class InflateException : Java.Lang.RuntimeException
    {
        public InflateException(string message) : base(message) { }
        public InflateException(string message, Exception inner) : base(message + ": " + inner.Message) { Inner = inner; }
        public Exception Inner { get; }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        public interface IFactory : IJavaObject { View OnCreateView(string name, Context context, IAttributeSet attrs); }
        public interface IFactory2 : IFactory { View OnCreateView(View parent, string name, Context context, IAttributeSet attrs); }
        /// <summary>Used by every inflater that has no factory of its own (a binding layer registers here once).</summary>
        public static IFactory2 DefaultFactory2 { get; set; }
        /// <summary>Raised for every view an inflater creates, after its attributes are applied and before its children are inflated.</summary>
        public static event Action<View, IAttributeSet> ViewCreated;
        public LayoutInflater(Context context) { Context = context; }
        protected LayoutInflater(LayoutInflater original, Context newContext) { Context = newContext; Factory = original.Factory; Factory2 = original.Factory2; }
        public Context Context { get; }
        public IFactory Factory { get; set; }
        public IFactory2 Factory2 { get; set; }
        /// <summary>
        /// Both setters here simply replace any earlier factory, whereas Android throws
        /// IllegalStateException when a factory has already been set on the inflater.
        /// </summary>
        public void SetFactory(IFactory f) => Factory = f;
        public void SetFactory2(IFactory2 f) { Factory2 = f; Factory = f; }
        public virtual LayoutInflater CloneInContext(Context newContext) => new LayoutInflater(this, newContext);
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Context, LayoutInflater> _perContext = new System.Runtime.CompilerServices.ConditionalWeakTable<Context, LayoutInflater>();
        public static LayoutInflater From(Context context)
        {
            // A null context falls back to the application context in this stub; Android's From
            // calls getSystemService on the context and fails on null.
            if (context is Android.App.Activity a) return a.LayoutInflater;
            return _perContext.GetValue(context ?? Android.App.Application.Context, c => new LayoutInflater(c));
        }
        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
        public virtual View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var builtIn = BuiltIn(resource);
            if (builtIn != null) { if (root != null && attachToRoot) { root.AddView(builtIn); return root; } return builtIn; }
            var file = ResourceIdManager.GetFile(resource)
                ?? throw new Resources.NotFoundException("layout/" + (ResourceIdManager.GetName(resource) ?? "#0x" + resource.ToString("x")) + " (no XML file under " + ResourceIdManager.ResourcesPath + ")");
            var doc = XDocument.Load(file, LoadOptions.SetLineInfo);
            return Inflate(doc.Root, root, attachToRoot, System.IO.Path.GetFileName(file));
        }
        // The framework's simple item layouts, and library layouts with no file: a single TextView with id text1.
        View BuiltIn(int resource)
        {
            var name = ResourceIdManager.GetName(resource);
            // The framework's simple item layouts come out as a bare TextView or CheckedTextView
            // with no padding, minimum height or text appearance, unlike Android's real layout
            // files for them.
            if (name == null || !(name.StartsWith("android:") || ResourceIdManager.GetFile(resource) == null && (name.StartsWith("support_simple_") || name.StartsWith("simple_")))) return null;
            var tv = name.Contains("checked") || name.Contains("choice") ? new Android.Widget.CheckedTextView(Context) : new Android.Widget.TextView(Context);
            tv.Id = Android.Resource.Id.Text1;
            tv.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            return tv;
        }
        public View Inflate(XElement element, ViewGroup root, bool attachToRoot, string file = null)
        {
            if (element.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot) throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                InflateChildren(element, root, file);
                return root;
            }
            var attrs = new XmlAttributeSet(element);
            var view = CreateViewFromTag(root, element, attrs, file);
            ViewGroup.LayoutParams lp = null;
            // With a null root this stub still gives the view layout params read from its own
            // layout_ attributes; Android leaves such a view with no layout params, so its layout_
            // attributes are dropped.
            if (root != null) { lp = root.GenerateLayoutParams(attrs); if (!attachToRoot) view.LayoutParameters = lp; }
            else view.LayoutParameters = new ViewGroup.LayoutParams(Context, attrs);
            InflateChildren(element, view as ViewGroup, file);
            if (root != null && attachToRoot) { root.AddView(view, lp); return root; }
            return view;
        }
        void InflateChildren(XElement element, ViewGroup parent, string file)
        {
            if (parent != null)
                foreach (var child in element.Elements())
                {
                    var attrs = new XmlAttributeSet(child);
                    switch (child.Name.LocalName)
                    {
                        // Android makes the enclosing view request focus for this tag; this stub
                        // skips the element and does nothing.
                        case "requestFocus": continue;
                        case "include": Include(child, attrs, parent); continue;
                        case "merge": throw new InflateException("<merge /> must be the root element");
                    }
                    var view = CreateViewFromTag(parent, child, attrs, file);
                    var lp = parent.GenerateLayoutParams(attrs);
                    InflateChildren(child, view as ViewGroup, file);
                    parent.AddView(view, lp);
                }
            (parent as View)?.OnFinishInflate();
        }
        void Include(XElement e, XmlAttributeSet attrs, ViewGroup parent)
        {
            var layout = ResourceIdManager.Resolve(attrs.GetAttributeValue(null, "layout"));
            if (layout == 0) throw new InflateException("You must specify a valid layout reference in <include />");
            var file = ResourceIdManager.GetFile(layout) ?? throw new Resources.NotFoundException("layout/" + ResourceIdManager.GetName(layout));
            var inner = XDocument.Load(file, LoadOptions.SetLineInfo).Root;
            if (inner.Name.LocalName == "merge") { InflateChildren(inner, parent, file); return; }
            var innerAttrs = new XmlAttributeSet(inner);
            var view = CreateViewFromTag(parent, inner, innerAttrs, file);
            ViewGroup.LayoutParams lp = attrs.GetAttributeValue(XmlAttributeSet.AndroidNs, "layout_width") != null ? parent.GenerateLayoutParams(attrs) : parent.GenerateLayoutParams(innerAttrs);
            InflateChildren(inner, view as ViewGroup, file);
            var id = attrs.GetAttributeValue(XmlAttributeSet.AndroidNs, "id"); if (id != null) view.Id = ResourceIdManager.Resolve(id);
            switch (attrs.GetAttributeValue(XmlAttributeSet.AndroidNs, "visibility")) { case "gone": view.Visibility = ViewStates.Gone; break; case "invisible": view.Visibility = ViewStates.Invisible; break; case "visible": view.Visibility = ViewStates.Visible; break; }
            parent.AddView(view, lp);
        }
        View CreateViewFromTag(View parent, XElement e, XmlAttributeSet attrs, string file)
        {
            var name = e.Name.LocalName;
            if (name == "view") name = attrs.GetAttributeValue(null, "class") ?? throw new InflateException("<view> needs a class attribute");
            try
            {
                // Android asks Factory only when Factory2 is null; here Factory is also asked when
                // Factory2 returns null, and after SetFactory2 both hold the same object.
                var view = (Factory2 ?? DefaultFactory2)?.OnCreateView(parent, name, Context, attrs) ?? Factory?.OnCreateView(name, Context, attrs) ?? OnCreateView(parent, name, attrs);
                ViewCreated?.Invoke(view, attrs);
                return view;
            }
            catch (InflateException) { throw; }
            catch (Exception ex)
            {
                if (ex is TargetInvocationException t && t.InnerException != null) ex = t.InnerException;
                throw new InflateException($"Binary XML file {file} line #{((IXmlLineInfo)e).LineNumber}: Error inflating class {name}", ex);
            }
        }
        protected virtual View OnCreateView(View parent, string name, IAttributeSet attrs) => CreateViewByName(name, Context, attrs);
        public View CreateView(string name, string prefix, IAttributeSet attrs) => CreateViewByName(prefix + name, Context, attrs);
        static readonly string[] _prefixes = { "Android.Widget.", "Android.Views.", "Android.Webkit." };
        static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        static int _scannedAssemblies;
        /// <summary>The .NET type a layout tag names: a stand-in widget by short name, else any loaded type by full (or Java/[Register]) name, case-insensitively.</summary>
        public static Type FindType(string name)
        {
            lock (_types)
            {
                var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                if (assemblies.Length != _scannedAssemblies)
                {
                    _scannedAssemblies = assemblies.Length;
                    foreach (var a in assemblies)
                    {
                        if (a.IsDynamic) continue;
                        Type[] ts; try { ts = a.GetExportedTypes(); } catch { try { ts = a.GetTypes(); } catch (ReflectionTypeLoadException r) { ts = r.Types.Where(x => x != null).ToArray(); } catch { continue; } }
                        foreach (var t in ts.Where(x => !x.IsAbstract && typeof(Java.Lang.Object).IsAssignableFrom(x)))
                        {
                            var full = t.FullName.Replace('+', '.');
                            if (!_types.ContainsKey(full)) _types[full] = t;
                            var reg = t.GetCustomAttribute<RegisterAttribute>(false)?.Name?.Replace('/', '.');
                            if (reg != null && !_types.ContainsKey(reg)) _types[reg] = t;
                        }
                    }
                }
                // Names match case-insensitively here, while Android looks classes up by their
                // exact, case-sensitive name.
                if (!name.Contains('.')) foreach (var p in _prefixes) if (_types.TryGetValue(p + name, out var w)) return w;
                return _types.TryGetValue(name, out var r2) ? r2 : null;
            }
        }
        public static View CreateViewByName(string name, Context context, IAttributeSet attrs)
        {
            var type = FindType(name) ?? throw new InflateException("Error inflating class " + name + ": class not found");
            var ctor = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Context), typeof(IAttributeSet) }, null);
            if (ctor != null) return (View)ctor.Invoke(new object[] { context, attrs });
            // Android requires the (Context, AttributeSet) constructor and fails otherwise; this
            // stub falls back on a (Context) constructor and drops the attributes.
            ctor = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Context) }, null)
                ?? throw new InflateException("Error inflating class " + name + ": no (Context, IAttributeSet) constructor");
            return (View)ctor.Invoke(new object[] { context });
        }
    }
}

namespace Android.Util
{
    public interface IAttributeSet : IJavaObject
    {
        int AttributeCount { get; }
        string GetAttributeName(int index);
        string GetAttributeValue(int index);
        string GetAttributeValue(string namespaceURI, string name);
        int GetAttributeNameResource(int index);
        int GetAttributeResourceValue(string namespaceURI, string attribute, int defaultValue);
        int GetAttributeResourceValue(int index, int defaultValue);
        int GetAttributeIntValue(string namespaceURI, string attribute, int defaultValue);
        bool GetAttributeBooleanValue(string namespaceURI, string attribute, bool defaultValue);
        float GetAttributeFloatValue(string namespaceURI, string attribute, float defaultValue);
        string IdAttribute { get; }
        string ClassAttribute { get; }
        int StyleAttribute { get; }
        int GetIdAttributeResourceValue(int defaultValue);
        string PositionDescription { get; }
    }

    /// <summary>The attributes of one layout XML element. A null namespace matches any namespace; the res-auto
    /// namespace matches any app namespace (not android's).</summary>
    public sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
    {
        public const string AndroidNs = "http://schemas.android.com/apk/res/android", AutoNs = "http://schemas.android.com/apk/res-auto";
        readonly List<XAttribute> _attrs;
        public XmlAttributeSet(XElement element) { Element = element; _attrs = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToList(); }
        public XElement Element { get; }
        public string TagName => Element.Name.LocalName;
        public int AttributeCount => _attrs.Count;
        public string GetAttributeName(int index) => _attrs[index].Name.LocalName;
        public string GetAttributeNamespace(int index) => _attrs[index].Name.NamespaceName;
        public string GetAttributeValue(int index) => _attrs[index].Value;
        XAttribute Find(string ns, string name)
        {
            if (string.IsNullOrEmpty(ns))
                return _attrs.Where(a => a.Name.LocalName == name).OrderBy(a => a.Name.Namespace == XNamespace.None ? 0 : a.Name.NamespaceName == AndroidNs ? 2 : 1).FirstOrDefault();
            if (ns == AutoNs || (ns.StartsWith("http://schemas.android.com/apk/res/") && ns != AndroidNs))
                return _attrs.FirstOrDefault(a => a.Name.LocalName == name && a.Name.Namespace != XNamespace.None && a.Name.NamespaceName != AndroidNs);
            return _attrs.FirstOrDefault(a => a.Name.LocalName == name && a.Name.NamespaceName == ns);
        }
        public string GetAttributeValue(string namespaceURI, string name) => Find(namespaceURI, name)?.Value;
        public int GetAttributeNameResource(int index) => ResourceIdManager.GetId("attr", (_attrs[index].Name.NamespaceName == AndroidNs ? "android:" : "") + _attrs[index].Name.LocalName);
        public int GetAttributeResourceValue(string ns, string attribute, int defaultValue) { var v = GetAttributeValue(ns, attribute); var id = v == null ? 0 : ResourceIdManager.Resolve(v); return id == 0 ? defaultValue : id; }
        public int GetAttributeResourceValue(int index, int defaultValue) { var id = ResourceIdManager.Resolve(_attrs[index].Value); return id == 0 ? defaultValue : id; }
        /// <summary>
        /// Only decimal text parses here; Android's int conversion also accepts hex such as 0x1F or
        /// #1F.
        /// </summary>
        public int GetAttributeIntValue(string ns, string attribute, int defaultValue) => int.TryParse(Text(GetAttributeValue(ns, attribute)), out var i) ? i : defaultValue;
        /// <summary>
        /// Only the exact text "true" counts as true here; Android also accepts "1" and "TRUE".
        /// </summary>
        public bool GetAttributeBooleanValue(string ns, string attribute, bool defaultValue) { var v = Text(GetAttributeValue(ns, attribute)); return v == null ? defaultValue : v == "true"; }
        public float GetAttributeFloatValue(string ns, string attribute, float defaultValue) => float.TryParse(Text(GetAttributeValue(ns, attribute)), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var f) ? f : defaultValue;
        public string IdAttribute => GetAttributeValue(AndroidNs, "id");
        public string ClassAttribute => GetAttributeValue(null, "class");
        public int StyleAttribute => ResourceIdManager.Resolve(GetAttributeValue(null, "style"));
        public int GetIdAttributeResourceValue(int defaultValue) => GetAttributeResourceValue(AndroidNs, "id", defaultValue);
        public string PositionDescription => "Binary XML file line #" + ((IXmlLineInfo)Element).LineNumber;
        /// <summary>An attribute's text with value references (@string/x, @integer/x, …) replaced by the value.</summary>
        public static string Text(string value)
        {
            if (value == null || value.Length < 2 || value[0] != '@' || !value.Contains('/')) return value?.StartsWith("\\@") == true ? value.Substring(1) : value;
            var id = ResourceIdManager.Resolve(value);
            var kind = id == 0 ? null : ResourceIdManager.GetKind(id);
            if (kind == "id" || kind == "layout" || kind == "drawable" || kind == "mipmap" || kind == "style" || kind == "menu" || kind == null) return value;
            return Resources.Value(id) ?? throw new Resources.NotFoundException(value + " has no value");
        }
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density = 1f, ScaledDensity = 1f, Xdpi = 160f, Ydpi = 160f;
        public int WidthPixels = 480, HeightPixels = 800;
        public int DensityDpi = 160;
        public void SetTo(DisplayMetrics o) { Density = o.Density; ScaledDensity = o.ScaledDensity; Xdpi = o.Xdpi; Ydpi = o.Ydpi; WidthPixels = o.WidthPixels; HeightPixels = o.HeightPixels; DensityDpi = o.DensityDpi; }
    }

    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }
    public enum DataType { Null = 0, Reference = 1, Attribute = 2, String = 3, Float = 4, Dimension = 5, Fraction = 6, IntDec = 16, IntHex = 17, IntBoolean = 18, IntColorArgb8 = 28, IntColorRgb8 = 29 }
    public class TypedValue : Java.Lang.Object
    {
        public int ResourceId, Data;
        public DataType Type;
        public string String;
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            switch (unit)
            {
                case ComplexUnitType.Dip: return value * metrics.Density;
                case ComplexUnitType.Sp: return value * metrics.ScaledDensity;
                case ComplexUnitType.Pt: return value * metrics.Xdpi / 72f;
                case ComplexUnitType.In: return value * metrics.Xdpi;
                case ComplexUnitType.Mm: return value * metrics.Xdpi / 25.4f;
                default: return value;
            }
        }
    }

    public enum LogPriority { Verbose = 2, Debug = 3, Info = 4, Warn = 5, Error = 6, Assert = 7 }
    /// <summary>Log lines go to stderr when Log.Echo is set (off by default, so the host's screen output stays clean).</summary>
    public static class Log
    {
        public static bool Echo { get; set; }
        public static Action<LogPriority, string, string> Listener { get; set; }
        /// <summary>
        /// Always returns 0, where Android's Log methods return the number of bytes written; lines
        /// reach stderr only when Echo is set, not a system log.
        /// </summary>
        static int W(LogPriority p, string tag, string msg) { Listener?.Invoke(p, tag, msg); if (Echo) Console.Error.WriteLine($"{p.ToString()[0]}/{tag}: {msg}"); return 0; }
        public static int Verbose(string tag, string msg) => W(LogPriority.Verbose, tag, msg);
        public static int Debug(string tag, string msg) => W(LogPriority.Debug, tag, msg);
        public static int Info(string tag, string msg) => W(LogPriority.Info, tag, msg);
        public static int Warn(string tag, string msg) => W(LogPriority.Warn, tag, msg);
        public static int Error(string tag, string msg) => W(LogPriority.Error, tag, msg);
        public static int Error(string tag, string format, params object[] args) => W(LogPriority.Error, tag, string.Format(format, args));
        public static int Wtf(string tag, string msg) => W(LogPriority.Assert, tag, msg);
        public static int Debug(string tag, string format, params object[] args) => W(LogPriority.Debug, tag, string.Format(format, args));
        public static int Info(string tag, string format, params object[] args) => W(LogPriority.Info, tag, string.Format(format, args));
        public static int Warn(string tag, string format, params object[] args) => W(LogPriority.Warn, tag, string.Format(format, args));
    }

    public class SparseArray : Java.Lang.Object
    {
        readonly SortedDictionary<int, Java.Lang.Object> _m = new SortedDictionary<int, Java.Lang.Object>();
        public void Put(int key, Java.Lang.Object value) => _m[key] = value;
        public Java.Lang.Object Get(int key) => _m.TryGetValue(key, out var v) ? v : null;
    }
}
