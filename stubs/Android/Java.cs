// Stand-in for the Android platform, written for this project: the Java.Lang / Java.Util / Java.IO types the app uses,
// as plain .NET objects (no JVM). Java reflection maps onto .NET reflection of these stand-in classes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject
    {
        static long _handles;
        IntPtr _handle;
        public Object() { _handle = new IntPtr(Interlocked.Increment(ref _handles)); }
        public Object(IntPtr handle, JniHandleOwnership transfer) : this() { }
        public Class Class => Class.FromType(GetType());
        public void Dispose() { if (_handle == IntPtr.Zero) return; Dispose(true); _handle = IntPtr.Zero; GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { }
        public override string ToString() => Class.Name + "@" + GetHashCode().ToString("x");
        public static implicit operator Object(int v) => new Integer(v);
        public static implicit operator Object(long v) => new Long(v);
        public static implicit operator Object(bool v) => new Boolean(v);
        public static implicit operator Object(float v) => new Float(v);
        public static implicit operator Object(double v) => new Double(v);
        public static implicit operator Object(string v) => v == null ? null : new String(v);
        public static explicit operator int(Object o) => Convert.ToInt32(JavaConvert.Unbox(o));
        public static explicit operator long(Object o) => Convert.ToInt64(JavaConvert.Unbox(o));
        public static explicit operator bool(Object o) => Convert.ToBoolean(JavaConvert.Unbox(o));
        public static explicit operator float(Object o) => Convert.ToSingle(JavaConvert.Unbox(o));
        public static explicit operator double(Object o) => Convert.ToDouble(JavaConvert.Unbox(o));
        public static explicit operator string(Object o) => o?.ToString();
    }

    public interface ICharSequence : IJavaObject, IEnumerable<char>
    {
        int Length();
        ICharSequence SubSequenceFormatted(int start, int end);
        string ToString();
    }

    public sealed class String : Object, ICharSequence, System.IComparable
    {
        readonly string _s;
        public String(string s) { _s = s ?? ""; }
        public int Length() => _s.Length;
        public ICharSequence SubSequenceFormatted(int start, int end) => new String(_s.Substring(start, end - start));
        public override string ToString() => _s;
        public override bool Equals(object obj) => obj is String s ? s._s == _s : obj is string t && t == _s;
        public override int GetHashCode() => _s.GetHashCode();
        public int CompareTo(object obj) => string.CompareOrdinal(_s, obj?.ToString());
        public IEnumerator<char> GetEnumerator() => _s.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _s.GetEnumerator();
    }

    public abstract class Number : Object
    {
        internal abstract object Value { get; }
        public override string ToString() => Convert.ToString(Value, CultureInfo.InvariantCulture);
        public override bool Equals(object obj) => obj is Number n && n.GetType() == GetType() && Equals(n.Value, Value);
        public override int GetHashCode() => Value.GetHashCode();
    }
    public sealed class Integer : Number
    {
        public static readonly Class Type = Class.FromType(typeof(int));
        readonly int _v; public Integer(int v) { _v = v; } internal override object Value => _v;
    }
    public sealed class Long : Number { readonly long _v; public Long(long v) { _v = v; } internal override object Value => _v; }
    public sealed class Float : Number { readonly float _v; public Float(float v) { _v = v; } internal override object Value => _v; }
    public sealed class Double : Number { readonly double _v; public Double(double v) { _v = v; } internal override object Value => _v; }
    public sealed class Boolean : Object
    {
        public static readonly Class Type = Class.FromType(typeof(bool));
        readonly bool _v; public Boolean(bool v) { _v = v; }
        public bool BooleanValue() => _v;
        public override string ToString() => _v ? "true" : "false";
        public override bool Equals(object obj) => obj is Boolean b && b._v == _v;
        public override int GetHashCode() => _v.GetHashCode();
    }

    public class ClassLoader : Object { }
    public interface IRunnable : IJavaObject { void Run(); }

    public class Throwable : System.Exception, IJavaObject
    {
        public Throwable() { } public Throwable(string message) : base(message) { }
        public void Dispose() { }
    }
    public class Exception : Throwable { public Exception() { } public Exception(string m) : base(m) { } }
    public class RuntimeException : Exception { public RuntimeException() { } public RuntimeException(string m) : base(m) { } }
    public class IllegalStateException : RuntimeException { public IllegalStateException(string m) : base(m) { } }
    public class IllegalArgumentException : RuntimeException { public IllegalArgumentException(string m) : base(m) { } }
    public class NullPointerException : RuntimeException { public NullPointerException() { } public NullPointerException(string m) : base(m) { } }

    public class NoSuchFieldException : Exception { public NoSuchFieldException(string m) : base(m) { } }
    public class NoSuchMethodException : Exception { public NoSuchMethodException(string m) : base(m) { } }

    public static class Math
    {
        public static double Pow(double a, double b) => System.Math.Pow(a, b);
        public static double Sqrt(double a) => System.Math.Sqrt(a);
        public static int Max(int a, int b) => System.Math.Max(a, b);
        public static float Max(float a, float b) => System.Math.Max(a, b);
    }

    /// <summary>Java class object over a .NET type; names follow the Java convention (lower-case package + simple name).</summary>
    public sealed class Class : Object
    {
        static readonly Dictionary<Type, Class> _cache = new Dictionary<Type, Class>();
        internal readonly Type Type;
        Class(Type t) { Type = t; }
        public static Class FromType(Type type) { lock (_cache) { if (!_cache.TryGetValue(type, out var c)) _cache[type] = c = new Class(type); return c; } }
        public string Name
        {
            get
            {
                if (Type == typeof(int)) return "int"; if (Type == typeof(bool)) return "boolean";
                if (Type == typeof(long)) return "long"; if (Type == typeof(float)) return "float"; if (Type == typeof(double)) return "double";
                var reg = Type.GetCustomAttribute<RegisterAttribute>(false);
                if (reg != null) return reg.Name.Replace('/', '.');
                return (Type.Namespace ?? "").ToLowerInvariant() + "." + Type.Name.Split('`')[0];
            }
        }
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        public Reflect.Field GetDeclaredField(string name)
        {
            // Falls back on a case-insensitive name match; Java's getDeclaredField matches the
            // exact name only.
            var f = Type.GetField(name, All) ?? Type.GetFields(All).FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
            if (f == null) throw new NoSuchFieldException(name);
            return new Reflect.Field(f);
        }
        public Reflect.Method GetDeclaredMethod(string name, params Class[] parameterTypes)
        {
            var types = (parameterTypes ?? new Class[0]).Select(c => c.Type).ToArray();
            // Method names match case-insensitively here; Java's getDeclaredMethod needs the exact
            // name.
            var m = Type.GetMethods(All).FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)
                && x.GetParameters().Select(p => p.ParameterType).SequenceEqual(types));
            if (m == null) throw new NoSuchMethodException(name);
            return new Reflect.Method(m);
        }
        public override string ToString() => "class " + Name;
    }
}

namespace Java.Lang.Reflect
{
    /// <summary>
    /// Accessible is only stored; Get, Set and Invoke reach private members whatever it holds,
    /// while Java throws IllegalAccessException unless access was granted.
    /// </summary>
    public abstract class AccessibleObject : Java.Lang.Object { public bool Accessible { get; set; } }
    public sealed class Field : AccessibleObject
    {
        readonly FieldInfo _f; internal Field(FieldInfo f) { _f = f; }
        public Java.Lang.Object Get(Java.Lang.Object obj) => JavaConvert.ToJavaObject(_f.GetValue(obj));
        public void Set(Java.Lang.Object obj, Java.Lang.Object value) => _f.SetValue(obj, JavaConvert.FromJavaObject(value, _f.FieldType));
    }
    public sealed class Method : AccessibleObject
    {
        readonly MethodInfo _m; internal Method(MethodInfo m) { _m = m; }
        public Java.Lang.Object Invoke(Java.Lang.Object obj, params Java.Lang.Object[] args)
        {
            var ps = _m.GetParameters();
            // Missing arguments are filled with null here; Java's Method.invoke throws
            // IllegalArgumentException when the argument count is wrong.
            var a = ps.Select((p, i) => JavaConvert.FromJavaObject(args != null && i < args.Length ? args[i] : null, p.ParameterType)).ToArray();
            return JavaConvert.ToJavaObject(_m.Invoke(obj, a));
        }
    }
}

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        readonly CultureInfo _c;
        Locale(CultureInfo c) { _c = c; }
        public static Locale Default => new Locale(CultureInfo.CurrentCulture);
        public string Language => _c.TwoLetterISOLanguageName == "iv" ? "en" : _c.TwoLetterISOLanguageName;
        public string Country { get { try { return _c.Name.Contains('-') ? new RegionInfo(_c.Name).TwoLetterISORegionName : ""; } catch { return ""; } } }
        public override string ToString() => Country.Length > 0 ? Language + "_" + Country : Language;
    }

    public class Date : Java.Lang.Object
    {
        /// <summary>
        /// Time starts at 0, the Unix epoch, since this stub has no constructor reading the clock;
        /// Java's Date() holds the current time.
        /// </summary>
        public long Time { get; set; }
        /// <summary>
        /// Formats with the invariant culture, not Java's "EEE MMM dd HH:mm:ss zzz yyyy" pattern.
        /// </summary>
        public override string ToString() => DateTimeOffset.FromUnixTimeMilliseconds(Time).LocalDateTime.ToString(CultureInfo.InvariantCulture);
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception { public IOException() { } public IOException(string m) : base(m) { } }
    public class FileNotFoundException : IOException { public FileNotFoundException(string m) : base(m) { } }

    public class File : Java.Lang.Object
    {
        /// <summary>
        /// With no constructor taking a path, Path stays null in this stub; Java's File is always
        /// built from a path.
        /// </summary>
        public string Path { get; }
        public override string ToString() => Path;
    }
}
