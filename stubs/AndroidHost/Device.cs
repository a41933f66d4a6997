// Stands in for the Android device, written for this project: it gives the app its private data folder, creates the
// app's [Application] class, launches the MainLauncher activity with the splash theme, runs the UI thread, turns each
// input line into the touch or key the user would give, and prints the screen once the UI thread is idle.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace AndroidHost
{
    sealed partial class Device
    {
        const string AppAssembly = "Syvatec.Droid";
        public const string Help = "inputs: tap <id|text> (a field's drop-down icon: tap <field> @icon) · type <id> <text> (a DatePicker: type DatePicker yyyy-MM-dd; a TimePicker: type TimePicker HH:mm) · row <list-id> <N> [id] · menu <item-id|home [toolbar title]> · long <id|text> · back · dialog <button|item> · wait <text> [seconds] · quit";
        readonly string _dataDir;
        readonly List<string> _events = new List<string>();
        TextWriter _stderr;
        bool _started, _locate;
        int _inFlight;
        IDisposable _net;
        string _home, _xdg;
        public bool Exited { get; private set; }

        public Device(string dataDir) { _dataDir = dataDir; }

        /// <summary>Installs and launches the app; returns the first screen.</summary>
        public string Start()
        {
            if (_started) return Screen();
            _started = true;
            // The app's private folder: its home (personal files) and local application data.
            Directory.CreateDirectory(_dataDir);
            // .NET gives the personal folder (Personal/MyDocuments, where the app keeps CrashReport.log) only when it exists.
            Directory.CreateDirectory(Path.Combine(_dataDir, "Documents"));
            _home = Environment.GetEnvironmentVariable("HOME"); _xdg = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("HOME", _dataDir);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataDir);
            // What the app reports as errors: uncaught exceptions, error log lines, failed tasks, its console error log.
            Looper.UncaughtException = e => Event("! uncaught " + Describe(e), e.ToString());
            Android.Util.Log.Listener = (p, tag, msg) => { if (p >= Android.Util.LogPriority.Error) Event($"! log {tag}: {FirstLine(msg)}", null); };
            TaskScheduler.UnobservedTaskException += Unobserved;
            _stderr = Console.Error;
            Console.SetError(new LineTap(_stderr, ErrorLine));
            _net = DiagnosticListener.AllListeners.Subscribe(new NetWatch(this));
            ActivityHost.ToastShown += t => Event("-- toast \"" + t + "\"", null);
            ActivityHost.Exited += () => Exited = true;

            var app = AssemblyLoadContext.GetLoadContext(typeof(Device).Assembly).LoadFromAssemblyName(new AssemblyName(AppAssembly));
            LoadIdNames(app);
            var appType = app.GetTypes().First(t => typeof(Application).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>() != null);
            try { ActivityHost.CreateApplication(appType); }
            catch (Exception e) { Event("! application " + Describe(e), e.ToString()); }
            var launchers = ActivityHost.FindLaunchers(app);
            var entry = launchers.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>().Theme?.Contains("Splash") == true) ?? launchers.First();
            ActivityHost.Launch(entry);
            Settle(8000);
            return Output();
        }

        /// <summary>Handles one input line and returns the screen after it.</summary>
        public string Send(string input)
        {
            input = (input ?? "").Trim();
            var sp = input.IndexOf(' ');
            var cmd = sp < 0 ? input : input.Substring(0, sp);
            var arg = sp < 0 ? "" : input.Substring(sp + 1).Trim();
            if (cmd == "wait") { Wait(arg); return Output(); }
            if (cmd == "back")
            {
                // Back from another app (a viewer, the camera) returns to this one.
                var req = ActivityHost.ExternalRequests.LastOrDefault();
                if (req != null) ActivityHost.Answer(req, Result.Canceled); else ActivityHost.Back();
            }
            else if (cmd == "quit") { Stop(); return "bye"; }
            else if (cmd.Length > 0)
            {
                string note = null;
                if (!Ui(() => note = Dispatch(cmd, arg), 10000)) note = "! the UI thread did not finish the input within 10 s";
                if (note != null) Event(note, null);
            }
            Settle(5000);
            return Output();
        }

        /// <summary>The screen now, with what happened since the last screen (toasts, errors).</summary>
        public string Screen() => Output();

        public void Stop()
        {
            if (_stderr != null) { Console.SetError(_stderr); _stderr = null; }
            _net?.Dispose();
            // The app's failed tasks already dropped are told now, not during a later run in this process.
            GC.Collect(); GC.WaitForPendingFinalizers();
            TaskScheduler.UnobservedTaskException -= Unobserved;
            Looper.UncaughtException = null; Android.Util.Log.Listener = null;
            Environment.SetEnvironmentVariable("HOME", _home); Environment.SetEnvironmentVariable("XDG_DATA_HOME", _xdg);
            if (_started) Looper.MainLooper.Quit();
        }

        void Unobserved(object sender, UnobservedTaskExceptionEventArgs e) => Event("! unobserved task " + Describe(e.Exception.GetBaseException()), e.Exception.ToString());

        string Output()
        {
            var s = Render(true);
            lock (_events) _events.Clear();
            return s;
        }

        void Event(string line, string detail)
        {
            lock (_events) _events.Add(line);
            if (detail != null) _stderr?.WriteLine(detail);
        }

        /// <summary>An error line of the app's log (and the first frame with a file that follows it).</summary>
        void ErrorLine(string l)
        {
            if (l.StartsWith("[Error]") || l.StartsWith("[Fatal]")) { Event("! " + l, null); _locate = true; }
            else if (_locate && l.TrimStart().StartsWith("at ") && l.Contains(":line "))
            {
                _locate = false;
                var m = System.Text.RegularExpressions.Regex.Match(l, @"in (.+):line (\d+)");
                lock (_events) if (_events.Count > 0) _events[^1] += $" (at {Path.GetFileName(m.Groups[1].Value)}:{m.Groups[2].Value})";
            }
        }

        /// <summary>Counts the app's HTTP requests in flight (the device's network activity).</summary>
        sealed class NetWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            readonly Device _d; public NetWatch(Device d) { _d = d; }
            public void OnNext(DiagnosticListener l) { if (l.Name == "HttpHandlerDiagnosticListener") l.Subscribe(this); }
            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref _d._inFlight);
                else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref _d._inFlight);
            }
            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }

        static string Describe(Exception e)
        {
            while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null) e = e.InnerException;
            var frame = new StackTrace(e, true).GetFrames().FirstOrDefault(f => f.GetFileName() != null);
            return e.GetType().Name + ": " + FirstLine(e.Message) + (frame == null ? "" : $" (at {Path.GetFileName(frame.GetFileName())}:{frame.GetFileLineNumber()})");
        }

        static string FirstLine(string s) { s = s ?? ""; var i = s.IndexOf('\n'); return (i < 0 ? s : s.Substring(0, i)).TrimEnd('\r'); }

        /// <summary>Runs the action on the UI thread; false when it did not finish in time. App exceptions go to the
        /// UI thread's handler as on the device.</summary>
        static bool Ui(Action action, int timeoutMs)
        {
            var done = new ManualResetEventSlim();
            Looper.MainLooper.Post(() => { try { action(); } finally { done.Set(); } });
            return done.Wait(timeoutMs);
        }

        string Render(bool withEvents)
        {
            string s = null;
            if (!Ui(() => s = new Printer(this).Print(), 5000)) s = "(the UI thread is blocked)\n";
            if (!withEvents) return s;
            lock (_events) return _events.Count == 0 ? s : s + string.Join("\n", _events) + "\n";
        }

        /// <summary>Waits until the UI thread is idle, no request is in flight and the screen has stayed the same for half a
        /// second (the app often starts its next step a moment later).</summary>
        void Settle(int maxMs)
        {
            var sw = Stopwatch.StartNew();
            string last = null; long since = 0;
            while (sw.ElapsedMilliseconds < maxMs)
            {
                Looper.MainLooper.WaitForIdle(TimeSpan.FromMilliseconds(Math.Max(1, maxMs - sw.ElapsedMilliseconds)));
                var now = Volatile.Read(ref _inFlight) > 0 ? null : Render(false);
                if (now == null || now != last) { last = now; since = sw.ElapsedMilliseconds; }
                else if (sw.ElapsedMilliseconds - since >= 500 && Looper.MainLooper.IsIdle()) return;
                Thread.Sleep(100);
            }
        }

        void Wait(string arg)
        {
            var parts = arg.Split(' ');
            double secs = 10;
            if (parts.Length > 1 && double.TryParse(parts[^1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v)) { secs = v; arg = string.Join(" ", parts.Take(parts.Length - 1)); }
            var sw = Stopwatch.StartNew();
            while (!Render(true).Contains(arg))
            {
                if (sw.Elapsed.TotalSeconds > secs) { Event($"! timeout: \"{arg}\" did not show within {secs} s", null); return; }
                Thread.Sleep(100);
            }
            Settle(2000);
        }

        sealed class LineTap : TextWriter
        {
            readonly TextWriter _inner; readonly Action<string> _line; readonly StringBuilder _buf = new StringBuilder();
            public LineTap(TextWriter inner, Action<string> line) { _inner = inner; _line = line; }
            public override Encoding Encoding => _inner.Encoding;
            public override void Write(char value)
            {
                _inner.Write(value);
                lock (_buf) { if (value == '\n') { _line(_buf.ToString().TrimEnd('\r')); _buf.Clear(); } else _buf.Append(value); }
            }
            public override void Write(string value) { foreach (var c in value ?? "") Write(c); }
            public override void WriteLine(string value) { Write(value); Write('\n'); }
        }
    }
}
