// Stand-in for the Android platform, written for this project: Android.OS. The main Looper is one dedicated UI
// thread with a message queue (ordered by due time); Handler, View.Post, Activity.RunOnUiThread and the UI
// SynchronizationContext all post onto it. The host waits for it to be idle with Looper.MainLooper.WaitForIdle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Runtime;
using Java.Lang;

namespace Android.OS
{
    public sealed class Looper : Java.Lang.Object
    {
        sealed class Msg { public long Due; public long Seq; public Action Run; public object Token; }
        static readonly object _mainLock = new object();
        static Looper _main;
        readonly object _lock = new object();
        readonly List<Msg> _queue = new List<Msg>();
        readonly System.Threading.Thread _thread;
        long _seq; bool _busy, _quit;
        static readonly System.Diagnostics.Stopwatch _clock = System.Diagnostics.Stopwatch.StartNew();
        internal static long Now => _clock.ElapsedMilliseconds;
        /// <summary>Called for an exception thrown by UI work that no AndroidEnvironment handler took (default: printed to stderr).</summary>
        public static Action<System.Exception> UncaughtException { get; set; } = e => Console.Error.WriteLine("Uncaught exception on the UI thread: " + e);
        Looper(string name)
        {
            SynchronizationContext = new UiSynchronizationContext(this);
            _thread = new System.Threading.Thread(Loop) { IsBackground = true, Name = name };
            _thread.Start();
        }
        /// <summary>The UI thread's looper, started on first use.</summary>
        public static Looper MainLooper { get { lock (_mainLock) return _main ?? (_main = new Looper("main")); } }
        /// <summary>
        /// Only the main looper's thread gets a looper here; on a real device any thread that
        /// prepared its own looper gets it back.
        /// </summary>
        public static Looper MyLooper() => _main != null && _main.IsCurrentThread ? _main : null;
        /// <summary>
        /// Only starts the dedicated UI thread and does not turn the calling thread into a looper
        /// thread. Calling it twice is harmless here, whereas the real method throws
        /// IllegalStateException when the main looper already exists.
        /// </summary>
        public static void PrepareMainLooper() { var _ = MainLooper; }
        public System.Threading.Thread Thread => _thread;
        public bool IsCurrentThread => System.Threading.Thread.CurrentThread == _thread;
        public SynchronizationContext SynchronizationContext { get; }
        public MessageQueue Queue => new MessageQueue(this);
        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(SynchronizationContext);
            while (true)
            {
                Msg m;
                lock (_lock)
                {
                    while (true)
                    {
                        if (_quit) return;
                        if (_queue.Count > 0 && _queue[0].Due <= Now) { m = _queue[0]; _queue.RemoveAt(0); _busy = true; break; }
                        var wait = _queue.Count > 0 ? (int)System.Math.Max(1, _queue[0].Due - Now) : Timeout.Infinite;
                        Monitor.PulseAll(_lock);
                        Monitor.Wait(_lock, wait);
                    }
                }
                try { m.Run(); }
                catch (System.Exception e) { if (!AndroidEnvironment.RaiseUnhandled(e)) UncaughtException?.Invoke(e); }
                finally { lock (_lock) { _busy = false; Monitor.PulseAll(_lock); } }
            }
        }
        /// <summary>Queues work on the UI thread after delayMillis; token identifies it for RemoveCallbacks.</summary>
        public void Post(Action action, long delayMillis = 0, object token = null)
        {
            if (action == null) return;
            lock (_lock)
            {
                var m = new Msg { Due = Now + System.Math.Max(0, delayMillis), Seq = ++_seq, Run = action, Token = token ?? action };
                int i = _queue.FindIndex(x => x.Due > m.Due);
                _queue.Insert(i < 0 ? _queue.Count : i, m);
                Monitor.PulseAll(_lock);
            }
        }
        public void RemoveCallbacks(object token)
        {
            lock (_lock) _queue.RemoveAll(m => token == null || Equals(m.Token, token));
        }
        /// <summary>Runs the function on the UI thread and waits for its result (inline when already on it).</summary>
        public T Invoke<T>(Func<T> f)
        {
            if (IsCurrentThread) return f();
            var tcs = new TaskCompletionSource<T>();
            Post(() => { try { tcs.SetResult(f()); } catch (System.Exception e) { tcs.SetException(e); } });
            return tcs.Task.GetAwaiter().GetResult();
        }
        public void Invoke(Action a) => Invoke<bool>(() => { a(); return true; });
        /// <summary>True when nothing runs and no message is due within the horizon (delayed work further out is ignored).</summary>
        public bool IsIdle(long horizonMillis = 1000)
        {
            lock (_lock) return !_busy && (_queue.Count == 0 || _queue[0].Due > Now + horizonMillis);
        }
        /// <summary>Blocks (off the UI thread) until the queue is idle or the timeout passes; returns whether it became idle.</summary>
        public bool WaitForIdle(TimeSpan timeout, long horizonMillis = 1000)
        {
            var end = Now + (long)timeout.TotalMilliseconds;
            lock (_lock)
            {
                while (true)
                {
                    if (!_busy && (_queue.Count == 0 || _queue[0].Due > Now + horizonMillis)) return true;
                    var left = end - Now; if (left <= 0) return false;
                    Monitor.Wait(_lock, (int)System.Math.Min(left, 50));
                }
            }
        }
        public int PendingCount { get { lock (_lock) return _queue.Count; } }
        public void Quit() { lock (_lock) { _quit = true; Monitor.PulseAll(_lock); } }
        sealed class UiSynchronizationContext : SynchronizationContext
        {
            readonly Looper _l; public UiSynchronizationContext(Looper l) { _l = l; }
            public override void Post(SendOrPostCallback d, object state) => _l.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => _l.Invoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public sealed class MessageQueue : Java.Lang.Object
    {
        readonly Looper _l; internal MessageQueue(Looper l) { _l = l; }
        public bool IsIdle => _l.IsIdle(0);
    }

    public class Message : Java.Lang.Object
    {
        public Handler Target;
        /// <summary>
        /// With no target this does nothing, whereas the real method throws a NullPointerException.
        /// </summary>
        public void SendToTarget() => Target?.SendMessage(this);
    }

    public class Handler : Java.Lang.Object
    {
        /// <summary>
        /// A null looper falls back to the main looper here; the real constructor fails on null.
        /// </summary>
        public Handler(Looper looper) { Looper = looper ?? Looper.MainLooper; }
        public Looper Looper { get; }
        public bool Post(Action action) { Looper.Post(action, 0, action); return true; }
        public bool SendMessage(Message m) => SendMessageDelayed(m, 0);
        public bool SendMessageDelayed(Message m, long delayMillis) { m.Target = this; Looper.Post(() => DispatchMessage(m), delayMillis, this); return true; }
        public virtual void DispatchMessage(Message m) => HandleMessage(m);
        public virtual void HandleMessage(Message msg) { }
    }

    public interface IParcelable : IJavaObject
    {
    }

    [Flags] public enum ParcelableWriteFlags { }

    /// <summary>A parcel is an ordered list of values: written in order, read back in the same order.</summary>
    public sealed class Parcel : Java.Lang.Object
    {
        readonly List<object> _items = new List<object>(); int _pos;
        object Next() => _pos < _items.Count ? _items[_pos++] : null;
        public void WriteInt(int v) => _items.Add(v);
        public int ReadInt() => Next() is int i ? i : 0;
        public void WriteFloat(float v) => _items.Add(v);
        public float ReadFloat() => Next() is float f ? f : 0;
        public void WriteString(string v) => _items.Add(v);
        public string ReadString() => Next() as string;
        /// <summary>
        /// Stores the object itself and ignores the flags; a real Parcel has the object write its
        /// fields through WriteToParcel.
        /// </summary>
        public void WriteParcelable(IParcelable p, ParcelableWriteFlags flags) => _items.Add(p);
        /// <summary>
        /// Ignores the loader and returns the very instance that was written, not a new one built
        /// from the parcel's data.
        /// </summary>
        public IParcelable ReadParcelable(Java.Lang.ClassLoader loader) => Next() as IParcelable;
    }

    public sealed class Bundle : Java.Lang.Object, IParcelable
    {
        readonly Dictionary<string, object> _m = new Dictionary<string, object>();
        public Bundle() { }
        public ICollection<string> KeySet() => _m.Keys.ToList();
        public bool ContainsKey(string key) => _m.ContainsKey(key);
        public void Remove(string key) => _m.Remove(key);
        T Get<T>(string key, T def) => _m.TryGetValue(key, out var v) && v is T t ? t : def;
        public Java.Lang.Object Get(string key) => JavaConvert.ToJavaObject(_m.TryGetValue(key, out var v) ? v : null);
        public void PutString(string key, string v) => _m[key] = v;
        public string GetString(string key) => Get<string>(key, null);
        public string GetString(string key, string def) => Get(key, def);
        public void PutInt(string key, int v) => _m[key] = v;
        public int GetInt(string key, int def = 0) => Get(key, def);
        public void PutLong(string key, long v) => _m[key] = v;
        public void PutFloat(string key, float v) => _m[key] = v;
        public void PutDouble(string key, double v) => _m[key] = v;
        public void PutBoolean(string key, bool v) => _m[key] = v;
        public bool GetBoolean(string key, bool def = false) => Get(key, def);
        public void PutStringArray(string key, string[] v) => _m[key] = v;
        public void PutBundle(string key, Bundle v) => _m[key] = v;
        public void PutParcelable(string key, IParcelable v) => _m[key] = v;
        public Java.Lang.Object GetParcelable(string key) => Get<object>(key, null) as Java.Lang.Object;
    }

    public static class Build
    {
        /// <summary>
        /// Always reports API level 28; a real device reports its own level.
        /// </summary>
        public static class VERSION { public static BuildVersionCodes SdkInt => BuildVersionCodes.P; }
    }
    public enum BuildVersionCodes
    {
Lollipop = 21,
        M = 23, P = 28
    }

    public static class StrictMode
    {
        /// <summary>
        /// Ignores the policy; the real method installs it for the process.
        /// </summary>
        public static void SetVmPolicy(VmPolicy policy) { }
        public sealed class VmPolicy : Java.Lang.Object
        {
            public sealed class Builder : Java.Lang.Object
            {
                public Builder DetectActivityLeaks() => this;
                public Builder PenaltyLog() => this; public VmPolicy Build() => new VmPolicy();
            }
        }
    }

    public static class SystemClock
    {
        /// <summary>
        /// Counts milliseconds since the stub's clock started, not since boot as on a device.
        /// </summary>
        public static long ElapsedRealtime() => Looper.Now;
    }

    public interface IBinder : IJavaObject { }
    public sealed class Binder : Java.Lang.Object, IBinder { }
}
