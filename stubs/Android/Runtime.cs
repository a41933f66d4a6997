// Stand-in for the Android platform, written for this project: Android.Runtime (marshalling attributes, JavaCast,
// the unhandled-exception hook) and the resource table: ResourceIdManager maps the app's generated Resource
// constants to resource names and reads the app's Resources folder (values, layouts, menus) and Assets folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0 }

    /// <summary>
    /// Carries no Handle, unlike the real interface, which exposes the JNI handle of the Java peer.
    /// </summary>
    public interface IJavaObject : IDisposable { }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public string Name { get; }
    }
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class Extensions
    {
        /// <summary>
        /// Only tests the .NET type of the instance. The real JavaCast asks the Java side, so it
        /// can succeed where the managed type does not implement TResult.
        /// </summary>
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
        {
            if (instance == null) return null;
            return instance as TResult ?? throw new InvalidCastException($"Unable to convert instance of type '{instance.GetType().FullName}' to type '{typeof(TResult).FullName}'.");
        }
    }

    /// <summary>Boxes a plain .NET value as a Java object (adapters hand items out as Java.Lang.Object).</summary>
    public sealed class JavaObjectBox : Java.Lang.Object
    {
        public JavaObjectBox(object value) { Value = value; }
        public object Value { get; }
        public override string ToString() => Value?.ToString();
        public override bool Equals(object obj) => obj is JavaObjectBox b ? Equals(b.Value, Value) : Equals(obj, Value);
        public override int GetHashCode() => Value?.GetHashCode() ?? 0;
    }

    public static class JavaConvert
    {
        public static Java.Lang.Object ToJavaObject(object v)
        {
            switch (v)
            {
                case null: return null;
                case Java.Lang.Object o: return o;
                case string s: return new Java.Lang.String(s);
                case int i: return new Java.Lang.Integer(i);
                case long l: return new Java.Lang.Long(l);
                case bool b: return new Java.Lang.Boolean(b);
                case float f: return new Java.Lang.Float(f);
                case double d: return new Java.Lang.Double(d);
                default: return new JavaObjectBox(v);
            }
        }
        public static object Unbox(Java.Lang.Object o)
        {
            switch (o)
            {
                case null: return null;
                case Java.Lang.Number n: return n.Value;
                case Java.Lang.Boolean b: return b.BooleanValue();
                case Java.Lang.String s: return s.ToString();
                case JavaObjectBox x: return x.Value;
                default: return o;
            }
        }
        public static object FromJavaObject(Java.Lang.Object o, Type target)
        {
            if (o == null || target.IsInstanceOfType(o)) return o;
            var v = Unbox(o);
            if (v == null || target.IsInstanceOfType(v)) return v;
            return Convert.ChangeType(v, target);
        }
        public static T FromJavaObject<T>(Java.Lang.Object o) => (T)FromJavaObject(o, typeof(T));
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception e) { Exception = e; }
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;
        /// <summary>Raised by the UI loop for an exception nobody caught; true when a handler marked it handled.</summary>
        public static bool RaiseUnhandled(Exception e)
        {
            var a = new RaiseThrowableEventArgs(e);
            UnhandledExceptionRaiser?.Invoke(null, a);
            return a.Handled;
        }
    }

    /// <summary>
    /// The resource table. The host (or the application start) registers the app's generated Resource class and its
    /// Resources/Assets folders; ids then map to (kind, name) and back, and values/layouts/menus are read from the files.
    /// </summary>
    public static class ResourceIdManager
    {
        static readonly object _lock = new object();
        static readonly Dictionary<int, (string kind, string name)> _byId = new Dictionary<int, (string, string)>();
        static readonly Dictionary<string, int> _byName = new Dictionary<string, int>();
        static Dictionary<string, XElement> _values;
        static int _nextId = 0x7f500000;
        static readonly Dictionary<string, string> _kinds = new Dictionary<string, string>
        { { "Dimension", "dimen" }, { "Attribute", "attr" }, { "Boolean", "bool" }, { "Animation", "anim" }, { "Styleable", null } };
        /// <summary>
        /// Does nothing here; in Xamarin.Android this call updates the app's generated resource
        /// ids.
        /// </summary>
        public static void UpdateIdValues() { }
        public static Type ResourceType { get; private set; }
        public static string ResourcesPath { get; set; }
        public static string AssetsPath { get; set; }
        static ResourceIdManager() { AddConstants(typeof(Android.Resource), "android:"); }
        /// <summary>Registers the app's Resource class; folders default to Resources/ and Assets/ beside its assembly.</summary>
        public static void Register(Type resourceType, string resourcesPath = null, string assetsPath = null)
        {
            lock (_lock)
            {
                var dir = Path.GetDirectoryName(resourceType.Assembly.Location) ?? AppContext.BaseDirectory;
                ResourceType = resourceType;
                ResourcesPath = resourcesPath ?? Path.Combine(dir, "Resources");
                AssetsPath = assetsPath ?? Path.Combine(dir, "Assets");
                _values = null;
                AddConstants(resourceType, "");
            }
        }
        /// <summary>Finds a class named Resource (with a nested Layout class) in the assembly and registers it, once.</summary>
        public static void EnsureRegistered(Assembly assembly)
        {
            if (ResourceType != null || assembly == null) return;
            Type[] types; try { types = assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            var t = types.FirstOrDefault(x => x.Name == "Resource" && x.GetNestedType("Layout") != null);
            if (t != null) Register(t);
        }
        static void AddConstants(Type resourceType, string prefix)
        {
            foreach (var nested in resourceType.GetNestedTypes())
            {
                var kind = _kinds.TryGetValue(nested.Name, out var k) ? k : nested.Name.ToLowerInvariant();
                if (kind == null) continue;
                foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral && f.FieldType == typeof(int)))
                {
                    var id = (int)f.GetRawConstantValue();
                    var name = prefix.Length == 0 ? f.Name : kind == "attr" && !f.Name.StartsWith("State") && !f.Name.StartsWith("Layout") ? char.ToLowerInvariant(f.Name[0]) + f.Name.Substring(1) : ToResName(f.Name);
                    _byId[id] = (kind, prefix + name);
                    _byName[kind + "/" + prefix + name] = id;
                    if (prefix.Length > 0) _byName[kind + "/" + prefix + f.Name] = id;
                }
            }
        }
        // Framework constant names are Pascal case (SimpleListItem1); resource names are snake case (simple_list_item_1).
        static string ToResName(string s)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                var c = s[i];
                if (i > 0 && (char.IsUpper(c) || (char.IsDigit(c) && !char.IsDigit(s[i - 1])))) sb.Append('_');
                sb.Append(char.ToLowerInvariant(c));
            }
            return sb.ToString();
        }
        public static string GetKind(int id) { lock (_lock) return _byId.TryGetValue(id, out var r) ? r.kind : null; }
        public static string GetName(int id) { lock (_lock) return _byId.TryGetValue(id, out var r) ? r.name : null; }
        public static string GetEntryName(int id) { var n = GetName(id); return n?.Substring(n.IndexOf(':') + 1); }
        /// <summary>Id of a resource by kind and name ("id", "foo"); with create, a new id is made for a name no constant names.</summary>
        public static int GetId(string kind, string name, bool create = false)
        {
            lock (_lock)
            {
                if (_byName.TryGetValue(kind + "/" + name, out var id)) return id;
                var ci = _byName.FirstOrDefault(p => string.Equals(p.Key, kind + "/" + name, StringComparison.OrdinalIgnoreCase));
                if (ci.Key != null) return ci.Value;
                if (!create) return 0;
                id = ++_nextId;
                _byId[id] = (kind, name); _byName[kind + "/" + name] = id;
                return id;
            }
        }
        /// <summary>Resolves "@+id/x", "@id/x", "@android:id/x", "@string/x", "?attr/x" to an id (0 when unknown).</summary>
        public static int Resolve(string reference)
        {
            if (string.IsNullOrEmpty(reference) || (reference[0] != '@' && reference[0] != '?')) return 0;
            var r = reference.Substring(1);
            bool create = r.StartsWith("+"); if (create) r = r.Substring(1);
            var prefix = ""; if (r.StartsWith("android:")) { prefix = "android:"; r = r.Substring(8); }
            var slash = r.IndexOf('/'); if (slash < 0) return 0;
            return GetId(r.Substring(0, slash), prefix + r.Substring(slash + 1), create);
        }
        public static string FindFile(string folder, string name)
        {
            if (ResourcesPath == null || name == null) return null;
            foreach (var dir in new[] { folder, folder + "-v21" })
            {
                var d = Path.Combine(ResourcesPath, dir);
                if (!Directory.Exists(d)) continue;
                var f = Directory.GetFiles(d).FirstOrDefault(x => string.Equals(Path.GetFileNameWithoutExtension(x), name, StringComparison.OrdinalIgnoreCase));
                if (f != null) return f;
            }
            return null;
        }
        /// <summary>The XML file of a layout/menu/drawable id, or null.</summary>
        public static string GetFile(int id) { lock (_lock) return _byId.TryGetValue(id, out var r) && !r.name.StartsWith("android:") ? FindFile(r.kind, r.name) : null; }
        static Dictionary<string, XElement> Values
        {
            get
            {
                lock (_lock)
                {
                    if (_values != null) return _values;
                    _values = new Dictionary<string, XElement>();
                    var dir = ResourcesPath == null ? null : Path.Combine(ResourcesPath, "values");
                    if (dir != null && Directory.Exists(dir))
                        foreach (var file in Directory.GetFiles(dir, "*.xml"))
                            foreach (var e in XDocument.Load(file).Root.Elements())
                            {
                                var name = (string)e.Attribute("name"); if (name == null) continue;
                                var kind = e.Name.LocalName == "item" ? (string)e.Attribute("type") : e.Name.LocalName;
                                if (kind == "string-array" || kind == "integer-array") kind = "array";
                                _values[kind + "/" + name] = e;
                            }
                    return _values;
                }
            }
        }
        static readonly Dictionary<string, string> _defined = new Dictionary<string, string>();
        /// <summary>Adds a value resource at run time (e.g. a theme colour that has no resource of its own) and returns its id.</summary>
        public static int Define(string kind, string name, string value)
        {
            var id = GetId(kind, name, true);
            lock (_lock) _defined[kind + "/" + name] = value;
            return id;
        }
        /// <summary>A &lt;style&gt; element of the values files, by name.</summary>
        public static XElement GetStyle(string name) => Find("style", name);
        /// <summary>The number an enum/flag attribute value stands for, from the &lt;attr&gt; declarations in the values files.</summary>
        public static int? GetAttrEnumValue(string attr, string text)
        {
            if (attr == null || text == null) return null;
            var defs = Values.Values.SelectMany(e => e.DescendantsAndSelf("attr")).Where(a => (string)a.Attribute("name") == attr).ToList();
            int? result = null;
            foreach (var part in text.Split('|'))
            {
                var v = defs.SelectMany(d => d.Elements()).FirstOrDefault(x => (string)x.Attribute("name") == part.Trim())?.Attribute("value")?.Value;
                if (v == null) return result;
                result = (result ?? 0) | (v.StartsWith("0x") ? Convert.ToInt32(v.Substring(2), 16) : int.Parse(v));
            }
            return result;
        }
        static XElement Find(string kind, string name)
        {
            var v = Values;
            if (v.TryGetValue(kind + "/" + name, out var e)) return e;
            return v.FirstOrDefault(p => string.Equals(p.Key, kind + "/" + name, StringComparison.OrdinalIgnoreCase)).Value;
        }
        /// <summary>The text of a values entry (string, color, dimen, integer, bool), references followed; null when absent.</summary>
        public static string GetValue(int id)
        {
            string kind, name;
            lock (_lock) { if (!_byId.TryGetValue(id, out var r)) return null; (kind, name) = r; }
            return GetValue(kind, name);
        }
        public static string GetValue(string kind, string name)
        {
            for (int depth = 0; depth < 10; depth++)
            {
                lock (_lock) if (_defined.TryGetValue(kind + "/" + name, out var d)) return d;
                var e = Find(kind, name);
                if (e == null) return null;
                var s = Unescape(e.Value);
                if (s.StartsWith("@") && s.Contains('/')) { var r = s.Substring(1); kind = r.Substring(0, r.IndexOf('/')); name = r.Substring(r.IndexOf('/') + 1); continue; }
                return s;
            }
            return null;
        }
        public static string[] GetArray(int id)
        {
            var e = Find("array", GetEntryName(id) ?? "");
            return e?.Elements("item").Select(i => { var s = Unescape(i.Value); return s.StartsWith("@") ? GetValue(Resolve(s)) ?? s : s; }).ToArray();
        }
        internal static string Unescape(string s)
        {
            s = s.Trim();
            if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"') s = s.Substring(1, s.Length - 2);
            return s.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\@", "@").Replace("\\\\", "\\");
        }
        /// <summary>Dimension text ("16dp", "14sp", "2px", "1pt") in pixels at the given density.</summary>
        public static float ParseDimension(string s, float density = 1f, float scaledDensity = 1f)
        {
            if (string.IsNullOrEmpty(s)) return 0;
            s = s.Trim();
            int i = s.Length; while (i > 0 && char.IsLetter(s[i - 1])) i--;
            float.TryParse(s.Substring(0, i), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v);
            switch (s.Substring(i))
            {
                case "dp": case "dip": return v * density;
                case "sp": return v * scaledDensity;
                case "pt": return v * 160f / 72f * density;
                case "in": return v * 160f * density;
                case "mm": return v * 160f / 25.4f * density;
                default: return v;
            }
        }
    }
}

namespace Android
{
    /// <summary>The framework's own resource ids (android.R).</summary>
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Home = 16908332, Text1 = 16908308, Content = 16908290
;
        }
        public sealed class Layout
        {
            public const int SimpleListItem1 = 17367043
, SimpleDropDownItem1Line = 17367050
;
        }
        public sealed class Attribute
        {
            public const int ColorForeground = 16842800, WindowBackground = 16842836
, StateEnabled = 16842910

, ColorForegroundInverse = 16843270
, BorderlessButtonStyle = 16843563
, ColorAccent = 16843829;
        }
        public sealed class Color
        {
            public const int HoloBlueBright = 17170459, HoloGreenLight = 17170452,
                HoloOrangeLight = 17170456, HoloRedLight = 17170454;
        }
        public sealed class String { public const int Ok = 17039370, Cancel = 17039360; }
    }

    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA", ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE"
;
        }
    }
}
