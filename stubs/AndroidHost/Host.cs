// Stands in for the Android device, written for this project: Host starts the app in a process of its own (here an
// assembly load context, so every Host gets fresh static state as a new app process would), then forwards the user's
// input to the Device inside it and hands back the screens it prints.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

namespace AndroidHost
{
    /// <summary>One run of the app: Start() launches it and returns the first screen; Send(input) handles one input line
    /// and returns the screen after it; Screen() returns the current screen.</summary>
    public sealed class Host : IDisposable
    {
        readonly Func<string> _start, _screen; readonly Func<string, string> _send; readonly Func<bool> _exited; readonly Action _stop;

        /// <param name="dataDir">The app's private data folder (its home); default: appdata/ beside the host.</param>
        public Host(string dataDir = null)
        {
            var dir = Path.GetDirectoryName(typeof(Host).Assembly.Location);
            var process = new AppProcess(dir);
            var asm = process.LoadFromAssemblyPath(typeof(Host).Assembly.Location);
            var device = Activator.CreateInstance(asm.GetType(typeof(Host).Namespace + ".Device"), Path.GetFullPath(dataDir ?? Path.Combine(dir, "appdata")));
            T D<T>(string name) where T : Delegate => (T)Delegate.CreateDelegate(typeof(T), device, name);
            _start = D<Func<string>>("Start"); _screen = D<Func<string>>("Screen"); _send = D<Func<string, string>>("Send");
            _exited = D<Func<bool>>("get_Exited"); _stop = D<Action>("Stop");
        }

        public string Start() => _start();
        public string Send(string input) => _send(input);
        public string Screen() => _screen();
        /// <summary>True once the last activity has finished (the app left the screen).</summary>
        public bool Exited => _exited();
        public void Dispose() => _stop();

        sealed class AppProcess : AssemblyLoadContext
        {
            readonly string _dir;
            public AppProcess(string dir) : base("app process") { _dir = dir; }
            protected override Assembly Load(AssemblyName name)
            {
                var path = Path.Combine(_dir, name.Name + ".dll");
                return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }
    }
}
