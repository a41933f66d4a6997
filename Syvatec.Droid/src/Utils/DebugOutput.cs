using System.Collections.Generic;
using System.Text;
using Android.App;
using Android.Content;
using Android.Widget;
using MvvmCross;
using Syvatec.Core;
using Syvatec.Core.Interfaces;
using Syvatec.Droid.Adapter;

namespace Syvatec.Droid.Utils
{
    /// <summary>
    /// The trace of services and statements: each routine gives a header, its messages and a
    /// footer with the time taken, indented by how deep it is nested. A pause shows the trace and
    /// holds every action until the trace is closed.
    /// </summary>
    public class DebugOutput : IDebug
    {
        private readonly Activity _activity;
        private readonly DebugAdapter _adapter;
        private readonly Stack<DebugItem> _routines = new Stack<DebugItem>();
        private Dialog _dialog;

        public DebugOutput(Activity activity)
        {
            _activity = activity;
            _adapter = new DebugAdapter(activity, new List<DebugLine>());
        }

        public void StartRoutine(DebugItem.EDebugItemType type, string name)
        {
            lock (_routines)
            {
                var item = new DebugItem(type, name, _routines.Count);
                _routines.Push(item);
                item.Start();
                Add(item, DebugLine.EDebugLineType.Header);
            }
        }

        public void LogRoutine(string message)
        {
            lock (_routines)
                if (_routines.Count > 0)
                    Add(_routines.Peek(), DebugLine.EDebugLineType.Message, message);
        }

        /// <summary>
        /// The time taken so far, e.g. when the server's reply arrives.
        /// </summary>
        public void SplitRoutine()
        {
            lock (_routines)
                if (_routines.Count > 0)
                    Add(_routines.Peek(), DebugLine.EDebugLineType.Footer);
        }

        public void EndRoutine()
        {
            lock (_routines)
            {
                if (_routines.Count == 0)
                    return;
                var item = _routines.Pop();
                item.Stop();
                Add(item, DebugLine.EDebugLineType.Footer);
            }
        }

        public void Pause()
        {
            App.DebuggingPause = true;
            _activity.RunOnUiThread(Show);
        }

        /// <summary>
        /// The line is made at once, so its message keeps its place; the list takes it on the UI
        /// thread.
        /// </summary>
        private void Add(DebugItem item, DebugLine.EDebugLineType type, string message = null)
        {
            var line = new DebugLine(item, type, message);
            _activity.RunOnUiThread(() => _adapter.Add(line));
        }

        /// <summary>
        /// Shows the trace; closing it ends the pause.
        /// </summary>
        public void Show()
        {
            if (_dialog == null)
            {
                var view = _activity.LayoutInflater.Inflate(Resource.Layout.DebugView, null);
                view.FindViewById<ListView>(Resource.Id.DebugList).Adapter = _adapter;
                view.FindViewById(Resource.Id.btn_debug_clear).Click += (s, e) =>
                {
                    lock (_routines)
                    {
                        _routines.Clear();
                        _adapter.Clear();
                    }
                };
                view.FindViewById(Resource.Id.btn_debug_send).Click += (s, e) => Send();
                view.FindViewById(Resource.Id.btn_debug_close).Click += (s, e) => _dialog.Dismiss();
                _dialog = new Dialog(_activity);
                _dialog.SetTitle("Debug");
                _dialog.SetContentView(view);
                _dialog.DismissEvent += (s, e) => App.DebuggingPause = false;
            }
            _dialog.Show();
        }

        /// <summary>
        /// Hands the trace as text to an e-mail app, addressed to the debug e-mail of the settings.
        /// </summary>
        private void Send()
        {
            var text = new StringBuilder();
            for (int i = 0; i < _adapter.Count; i++)
            {
                var line = _adapter.GetItem(i);
                text.Append(' ', line.Item.Indent * 5).AppendLine(line.Type == DebugLine.EDebugLineType.Header
                    ? $"{line.Item.Type} {line.Item.Name}" : line.Item.Messages[line.Index]);
            }
            var address = Mvx.Resolve<ISettingService>().GetValue<string>("DebugEmail");
            var intent = new Intent(Intent.ActionSendto).SetData(Android.Net.Uri.Parse("mailto:" + address));
            intent.PutExtra(Intent.ExtraText, text.ToString());
            _activity.StartActivity(intent);
        }
    }
}
