// Stand-in for the Android platform, written for this project: Android.App. Activities, fragments and dialogs go
// through their lifecycles as the host (ActivityHost) drives them on the UI thread: StartActivity creates the named
// activity and runs OnCreate/OnStart/OnPostCreate/OnResume, Finish unwinds it, fragment transactions put fragment
// views into their containers, dialogs register with ActivityHost so the host can print and answer them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1 }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; } public string Label { get; set; } public string Theme { get; set; }
        public bool NoHistory { get; set; } public ScreenOrientation ScreenOrientation { get; set; }
    }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = false)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Theme { get; set; }
    }

    public class Application : ContextWrapper
    {
        public interface IActivityLifecycleCallbacks : IJavaObject
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState); void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity); void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState); void OnActivityStarted(Activity activity); void OnActivityStopped(Activity activity);
        }
        static Application _default;
        internal readonly List<IActivityLifecycleCallbacks> Callbacks = new List<IActivityLifecycleCallbacks>();
        public Application() : base(null) { }
        protected Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        /// <summary>The application context: the running Application (a plain one until the host creates the app's).</summary>
        public static Context Context => ActivityHost.Application ?? (Context)(_default ?? (_default = new Application()));
        /// <summary>Posts to the UI thread's Looper.</summary>
        public static SynchronizationContext SynchronizationContext => Looper.MainLooper.SynchronizationContext;
        public override Context ApplicationContext => this;
        public virtual void OnCreate() { }
        public virtual void OnTerminate() { }
        public virtual void OnLowMemory() { }
        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => Callbacks.Add(callback);
        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => Callbacks.Remove(callback);
    }

    public class Activity : ContextThemeWrapper
    {
        internal enum St { Initial, Created, Started, Resumed, Paused, Stopped, Destroyed }
        internal St State;
        internal object Caller; internal int RequestCodeFromCaller = -1;
        internal Result ResultCode = Result.Canceled; internal Intent ResultData;
        Window _window; LayoutInflater _inflater; FragmentManager _fm; Resources.Theme _theme; string _title;
        internal FragmentManagerCore AppFragments;
        public Activity() : base(null, 0) { AppFragments = new FragmentManagerCore(this, null); }
        protected Activity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { AppFragments = new FragmentManagerCore(this, null); }
        public Intent Intent { get; set; }
        public Application Application => ActivityHost.Application ?? (Application)Application.Context;
        public override Context ApplicationContext => Application.Context;
        public Window Window => _window ?? (_window = new Window(this));
        public IWindowManager WindowManager => Window.WindowManager;
        public override Resources.Theme Theme
        {
            get
            {
                if (_theme != null) return _theme;
                _theme = Resources.NewTheme();
                _theme.StyleName = (GetType().GetCustomAttribute<ActivityAttribute>()?.Theme ?? Application?.GetType().GetCustomAttribute<ApplicationAttribute>()?.Theme ?? PackageManager.App.Theme)?.Replace("@style/", "");
                return _theme;
            }
        }
        public override void SetTheme(int resid) => Theme.ApplyStyle(resid, true);
        public virtual LayoutInflater LayoutInflater => _inflater ?? (_inflater = new LayoutInflater(this));
        public virtual MenuInflater MenuInflater => new MenuInflater(this);
        public FragmentManager FragmentManager => _fm ?? (_fm = new FragmentManager(AppFragments));
        public string Title { get => _title ?? GetType().GetCustomAttribute<ActivityAttribute>()?.Label; set { _title = value; OnTitleChanged(value == null ? null : new Java.Lang.String(value), default); } }
        protected virtual void OnTitleChanged(Java.Lang.ICharSequence title, Android.Graphics.Color color) { }
        public bool IsFinishing { get; private set; }
        public View CurrentFocus => Window.CurrentFocus;
        /// <summary>
        /// Fragments reach CREATED only when an override calls this base. This stub does not check
        /// that the base was called, unlike Android, which throws SuperNotCalledException when an
        /// OnCreate override skips it.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState) { AppFragments.DispatchState(FragmentBase.CREATED); }
        protected virtual void OnPostCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPostResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }
        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }
        public virtual void OnContentChanged() { }
        public virtual void OnAttachFragment(Fragment fragment) { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        /// <summary>Back: pops the fragment back stack, else finishes the activity.</summary>
        public virtual void OnBackPressed()
        {
            if (AppFragments.PopBackStackNow()) return;
            if (this is Android.Support.V4.App.FragmentActivity fa && fa.SupportFragments.PopBackStackNow()) return;
            Finish();
        }
        public virtual void SetContentView(int layoutResID) { var c = Window.ContentParent; c.RemoveAllViews(); LayoutInflater.Inflate(layoutResID, c, true); ContentSet(); }
        public virtual void SetContentView(View view) => SetContentView(view, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        public virtual void SetContentView(View view, ViewGroup.LayoutParams @params) { var c = Window.ContentParent; c.RemoveAllViews(); c.AddView(view, @params); ContentSet(); }
        void ContentSet() { if (!Window.DecorView.IsAttachedToWindow) Window.DecorView.DispatchAttached(true); OnContentChanged(); }
        public View FindViewById(int id) => Window.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => Window.FindViewById<T>(id);
        public override void StartActivity(Intent intent) => ActivityHost.StartActivity(this, intent, -1, this);
        public virtual void StartActivityForResult(Intent intent, int requestCode) => ActivityHost.StartActivity(this, intent, requestCode, this);
        public void StartActivityForResult(Type activityType, int requestCode) => StartActivityForResult(new Intent(this, activityType), requestCode);
        public void SetResult([GeneratedEnum] Result resultCode) => ResultCode = resultCode;
        public void SetResult([GeneratedEnum] Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }
        public virtual void Finish() { if (IsFinishing) return; IsFinishing = true; Looper.MainLooper.Post(() => ActivityHost.Destroy(this)); }
        public void RunOnUiThread(Action action) { if (Looper.MainLooper.IsCurrentThread) action(); else Looper.MainLooper.Post(action); }
        public void RunOnUiThread(Java.Lang.IRunnable action) => RunOnUiThread(action.Run);
        public void RequestPermissions(string[] permissions, int requestCode) => ActivityHost.RequestPermissions(this, permissions, requestCode);
        /// <summary>The options menu the activity (and its fragments) built; null until it is shown (after the first resume).</summary>
        public IMenu OptionsMenu { get; private set; }
        bool _menuPending;
        public virtual void InvalidateOptionsMenu()
        {
            if (_menuPending) return;
            _menuPending = true;
            Looper.MainLooper.Post(() => { _menuPending = false; if (State < St.Destroyed && State >= St.Created) BuildOptionsMenu(); });
        }
        internal virtual void BuildOptionsMenu()
        {
            var menu = new MenuImpl(this, PerformOptionsItemSelected);
            bool show = OnCreateOptionsMenu(menu);
            foreach (var f in MenuFragments()) f.OnCreateOptionsMenu(menu, MenuInflater);
            show &= OnPrepareOptionsMenu(menu);
            foreach (var f in MenuFragments()) f.OnPrepareOptionsMenu(menu);
            OptionsMenu = show ? menu : null;
            OptionsMenuBuilt(OptionsMenu);
            ActivityHost.RaiseChanged();
        }
        internal virtual void OptionsMenuBuilt(IMenu menu) { }
        internal virtual IEnumerable<FragmentBase> MenuFragments() => AppFragments.MenuFragments();
        /// <summary>Chooses an options item as the device does: the activity first, then fragments with menus.</summary>
        public bool PerformOptionsItemSelected(IMenuItem item)
        {
            if (OnOptionsItemSelected(item)) return true;
            foreach (var f in MenuFragments().ToList()) if (f.OnOptionsItemSelected(item)) return true;
            return false;
        }
        /// <summary>The action bar's home/up button.</summary>
        public bool PerformHomeSelected() => PerformOptionsItemSelected(new MenuImpl(this).Add(0, Android.Resource.Id.Home, 0, "home"));
        // Driven by ActivityHost.
        internal void PerformCreate(Bundle b) { State = St.Created; OnCreate(b); ActivityHost.Lifecycle(this, c => c.OnActivityCreated(this, b)); }
        internal void PerformStart()
        {
            OnStart(); State = St.Started;
            // Fragment views and OnActivityCreated come only after the activity's OnStart here.
            // Android dispatches the activity-created state at the end of performCreate, before
            // OnStart runs.
            DispatchFragments(FragmentBase.ACTIVITY_CREATED); DispatchFragments(FragmentBase.STARTED);
            ActivityHost.Lifecycle(this, c => c.OnActivityStarted(this));
        }
        internal void PerformResume()
        {
            OnResume(); State = St.Resumed;
            DispatchFragments(FragmentBase.RESUMED);
            ActivityHost.Lifecycle(this, c => c.OnActivityResumed(this));
            OnPostResume();
            InvalidateOptionsMenu();
        }
        internal void PerformPause() { if (State != St.Resumed) return; DispatchFragments(FragmentBase.STARTED); OnPause(); State = St.Paused; ActivityHost.Lifecycle(this, c => c.OnActivityPaused(this)); }
        internal void PerformStop() { if (State != St.Paused && State != St.Started) return; DispatchFragments(FragmentBase.ACTIVITY_CREATED); OnStop(); State = St.Stopped; ActivityHost.Lifecycle(this, c => c.OnActivityStopped(this)); }
        internal void PerformRestart() { OnRestart(); PerformStart(); }
        internal void PerformDestroy()
        {
            DispatchFragments(FragmentBase.INITIALIZING);
            OnDestroy(); State = St.Destroyed;
            if (Window.DecorView.IsAttachedToWindow) Window.DecorView.DispatchAttached(false);
            ActivityHost.Lifecycle(this, c => c.OnActivityDestroyed(this));
        }
        internal virtual void DispatchFragments(int state) => AppFragments.DispatchState(state);
        internal void PerformNewIntent(Intent i) { Intent = i; OnNewIntent(i); }
        internal virtual void DeliverResult(object requester, int requestCode, Result result, Intent data)
        {
            if (requester is Fragment f) f.OnActivityResult(requestCode, result, data);
            else OnActivityResult(requestCode, result, data);
        }
        internal void DeliverPermissions(object requester, int code, string[] perms, Permission[] results)
        {
            if (requester is FragmentBase f) f.OnRequestPermissionsResult(code, perms, results);
            else OnRequestPermissionsResult(code, perms, results);
        }
        public override string ToString() => GetType().Name;
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        bool _created; Window _window;
        IDialogInterfaceOnDismissListener _dismiss; IDialogInterfaceOnCancelListener _cancel;
        public Dialog(Context context) : this(context, 0) { }
        /// <summary>
        /// The themeResId argument is ignored in this stub, whereas Android applies that theme to
        /// the dialog's window. A null context also falls back to the application context here
        /// instead of failing.
        /// </summary>
        public Dialog(Context context, int themeResId) { Context = context ?? Application.Context; }
        public Context Context { get; }
        public Window Window => _window ?? (_window = new Window(Context));
        public bool IsShowing { get; private set; }
        public bool Cancelable { get; private set; } = true;
        public bool CanceledOnTouchOutside { get; private set; } = true;
        public string Title { get; private set; }
        public virtual void SetTitle(string title) => Title = title;
        public void SetCancelable(bool flag) => Cancelable = flag;
        public void SetCanceledOnTouchOutside(bool cancel) => CanceledOnTouchOutside = cancel;
        /// <summary>
        /// This always returns true and turns nothing on in this stub. Android requests the feature
        /// on the dialog's window and throws if content has already been added.
        /// </summary>
        public bool RequestWindowFeature(int featureId) => true;
        public View ContentView => Window.ContentParent.ChildCount > 0 ? Window.ContentParent.GetChildAt(0) : null;
        public virtual void SetContentView(View view) { Window.ContentParent.RemoveAllViews(); if (view != null) Window.ContentParent.AddView(view, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)); }
        public View FindViewById(int id) => Window.FindViewById(id);
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnStop() { }
        public virtual void OnBackPressed() { if (Cancelable) Cancel(); }
        public void Create() { if (_created) return; _created = true; OnCreate(null); }
        /// <summary>Shows the dialog: it is registered with ActivityHost (top of the dialog list) until dismissed.</summary>
        public virtual void Show()
        {
            if (IsShowing) return;
            Create();
            OnStart();
            IsShowing = true;
            Window.DecorView.DispatchAttached(true);
            ActivityHost.AddDialog(this);
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }
        public void Hide() { if (!IsShowing) return; IsShowing = false; ActivityHost.RemoveDialog(this); }
        public virtual void Dismiss()
        {
            if (!IsShowing && !_created) return;
            var was = IsShowing;
            IsShowing = false; _created = false;
            ActivityHost.RemoveDialog(this);
            if (Window.DecorView.IsAttachedToWindow) Window.DecorView.DispatchAttached(false);
            if (was) OnStop();
            // The dismiss listener and DismissEvent run inside Dismiss here, before it returns.
            // Android delivers them through a message posted to the dialog's handler, so they run
            // after dismiss has returned.
            _dismiss?.OnDismiss(this); DismissEvent?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// The cancel listener runs synchronously here, before Dismiss. Android sends the cancel
        /// message to the dialog's handler, so the listener runs later on the UI thread.
        /// </summary>
        public virtual void Cancel() { _cancel?.OnCancel(this); CancelEvent?.Invoke(this, EventArgs.Empty); Dismiss(); }
        public void SetOnDismissListener(IDialogInterfaceOnDismissListener l) => _dismiss = l;
        public void SetOnCancelListener(IDialogInterfaceOnCancelListener l) => _cancel = l;
        public void SetDismissMessage(Message msg) => DismissEvent += (s, e) => msg?.SendToTarget();
        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;
        public event EventHandler ShowEvent;
    }

    /// <summary>An alert dialog keeps its title, message, items and buttons; the host answers it with PerformButton/PerformItem.</summary>
    public class AlertDialog : Dialog
    {
        internal string[] ItemsField;
        internal EventHandler<DialogClickEventArgs> ItemHandler;
        readonly Dictionary<int, (string text, EventHandler<DialogClickEventArgs> handler)> _buttons = new Dictionary<int, (string, EventHandler<DialogClickEventArgs>)>();
        protected AlertDialog(Context context) : base(context) { }
        public string Message { get; private set; }
        public View View { get; private set; }
        public IReadOnlyList<string> Items => ItemsField ?? new string[0];
        public IReadOnlyDictionary<DialogButtonType, string> Buttons => _buttons.ToDictionary(b => (DialogButtonType)b.Key, b => b.Value.text);
        public void SetMessage(string message) => Message = message;
        public void SetView(View view) { View = view; if (view != null) SetContentView(view); }
        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) => _buttons[whichButton] = (text, handler);
        /// <summary>Presses a button (positive/negative/neutral): its handler runs, then the dialog closes.</summary>
        public bool PerformButton(DialogButtonType which)
        {
            if (!_buttons.TryGetValue((int)which, out var b)) return false;
            b.handler?.Invoke(this, new DialogClickEventArgs((int)which));
            Dismiss();
            return true;
        }
        /// <summary>Taps an item of the list: its handler runs, then the dialog closes.</summary>
        public bool PerformItem(int index)
        {
            if (index < 0 || index >= Items.Count) return false;
            ItemHandler?.Invoke(this, new DialogClickEventArgs(index));
            Dismiss();
            return true;
        }
        public class Builder : Java.Lang.Object
        {
            readonly Context _context; readonly List<Action<AlertDialog>> _steps = new List<Action<AlertDialog>>();
            bool _cancelable = true; IDialogInterfaceOnCancelListener _cancel;
            public Builder(Context context) { _context = context; }
            Builder S(Action<AlertDialog> a) { _steps.Add(a); return this; }
            public Builder SetTitle(string title) => S(d => d.SetTitle(title));
            public Builder SetMessage(string message) => S(d => d.SetMessage(message));
            public Builder SetCancelable(bool cancelable) { _cancelable = cancelable; return this; }
            public Builder SetOnCancelListener(IDialogInterfaceOnCancelListener l) { _cancel = l; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => S(d => d.SetButton((int)DialogButtonType.Positive, text, handler));
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => S(d => d.SetButton((int)DialogButtonType.Negative, text, handler));
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) => S(d => { d.ItemsField = items; d.ItemHandler = handler; });
            public AlertDialog Create()
            {
                var d = new AlertDialog(_context);
                foreach (var s in _steps) s(d);
                d.SetCancelable(_cancelable);
                if (_cancel != null) d.SetOnCancelListener(_cancel);
                return d;
            }
            public AlertDialog Show() { var d = Create(); d.Show(); return d; }
        }
    }

    public class DatePickerDialog : AlertDialog
    {
        public interface IOnDateSetListener : IJavaObject { void OnDateSet(DatePicker view, int year, int month, int dayOfMonth); }
        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(DatePicker view, int year, int monthOfYear, int dayOfMonth) { View = view; Year = year; MonthOfYear = monthOfYear; DayOfMonth = dayOfMonth; }
            public DatePicker View { get; } public int Year { get; } public int MonthOfYear { get; } public int DayOfMonth { get; }
        }
        IOnDateSetListener _listener;
        public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int month, int dayOfMonth) : base(context)
        {
            _listener = listener;
            DatePicker = new DatePicker(context); DatePicker.UpdateDate(year, month, dayOfMonth);
            SetView(DatePicker);
            SetButton((int)DialogButtonType.Positive, context.GetString(Android.Resource.String.Ok), (s, e) => { DatePicker.ClearFocus(); _listener?.OnDateSet(DatePicker, DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth); DateSet?.Invoke(this, new DateSetEventArgs(DatePicker, DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth)); });
            SetButton((int)DialogButtonType.Negative, context.GetString(Android.Resource.String.Cancel), (s, e) => Cancel());
        }
        public DatePicker DatePicker { get; }
        public event EventHandler<DateSetEventArgs> DateSet;
    }

    public class TimePickerDialog : AlertDialog
    {
        public interface IOnTimeSetListener : IJavaObject { void OnTimeSet(TimePicker view, int hourOfDay, int minute); }
        public class TimeSetEventArgs : EventArgs
        {
            public TimeSetEventArgs(TimePicker view, int hourOfDay, int minute) { TimePicker = view; HourOfDay = hourOfDay; Minute = minute; }
            public TimePicker TimePicker { get; } public int HourOfDay { get; } public int Minute { get; }
        }
        readonly IOnTimeSetListener _listener;
        public TimePickerDialog(Context context, IOnTimeSetListener listener, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            _listener = listener;
            TimePicker = new TimePicker(context) { Hour = hourOfDay, Minute = minute }; TimePicker.SetIs24HourView(new Java.Lang.Boolean(is24HourView));
            SetView(TimePicker);
            SetButton((int)DialogButtonType.Positive, context.GetString(Android.Resource.String.Ok), (s, e) => { _listener?.OnTimeSet(TimePicker, TimePicker.Hour, TimePicker.Minute); TimeSet?.Invoke(this, new TimeSetEventArgs(TimePicker, TimePicker.Hour, TimePicker.Minute)); });
            SetButton((int)DialogButtonType.Negative, context.GetString(Android.Resource.String.Cancel), (s, e) => Cancel());
        }
        public TimePicker TimePicker { get; }
        public event EventHandler<TimeSetEventArgs> TimeSet;
    }

    // ---------------------------------------------------------------- fragments

    /// <summary>What Android.App.Fragment and Android.Support.V4.App.Fragment share (stand-in): state, lifecycle callbacks, dialog hosting.</summary>
    public abstract class FragmentBase : Java.Lang.Object
    {
        internal const int INITIALIZING = 0, CREATED = 1, ACTIVITY_CREATED = 2, STARTED = 3, RESUMED = 4;
        internal int State;
        internal FragmentManagerCore Manager;
        internal Activity HostActivity;
        internal int ContainerId;
        internal bool Removing, Hidden, Detached;
        bool _hasMenu;
        protected FragmentBase() { }
        protected FragmentBase(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public string Tag { get; internal set; }
        public View View { get; internal set; }
        public Context Context => HostActivity;
        public Resources Resources => (HostActivity ?? Application.Context).Resources;
        public bool IsAdded => HostActivity != null && Manager != null && !Removing;
        public bool HasOptionsMenu { get => _hasMenu; set { if (_hasMenu == value) return; _hasMenu = value; if (IsAdded && !Hidden) HostActivity?.InvalidateOptionsMenu(); } }
        public bool MenuVisibility { get; set; } = true;
        public LayoutInflater LayoutInflater => (HostActivity != null ? HostActivity.LayoutInflater : LayoutInflater.From(Application.Context));
        public virtual void OnAttach(Context context) { }
        public virtual void OnAttach(Activity activity) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnViewStateRestored(Bundle savedInstanceState) { }
        public virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }
        public virtual void OnHiddenChanged(bool hidden) { }
        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
        public virtual void OnPrepareOptionsMenu(IMenu menu) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }
        public void StartActivity(Intent intent) => ActivityHost.StartActivity(RequireActivity(), intent, -1, this);
        public void StartActivityForResult(Intent intent, int requestCode) => ActivityHost.StartActivity(RequireActivity(), intent, requestCode, this);
        public void RegisterForContextMenu(View view) { view.LongClickable = true; view.ContextMenuOwner = ShowContextMenu; }
        public virtual void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo) { }
        public virtual bool OnContextItemSelected(IMenuItem item) => false;
        /// <summary>A long press on a registered view: the menu the fragment fills is shown; choosing an item closes it.</summary>
        bool ShowContextMenu(View v, IContextMenuContextMenuInfo info)
        {
            var menu = new MenuImpl(v.Context);
            menu.Dispatch = i => { ActivityHost.RemovePopup(menu); return OnContextItemSelected(i); };
            OnCreateContextMenu(menu, v, info);
            if (menu.Size() == 0) return false;
            foreach (var i in menu.Items) i.MenuInfo = info;
            ActivityHost.AddPopup(menu);
            return true;
        }
        Activity RequireActivity() => HostActivity ?? throw new Java.Lang.IllegalStateException("Fragment " + this + " not attached to Activity");
        public override string ToString() => GetType().Name + (Tag != null ? "{" + Tag + "}" : "");
        // Dialog hosting (DialogFragment of either flavour).
        internal bool ShowsDialogField = true, IsDialogFragment, Dismissed;
        internal Dialog DialogField;
        internal int BackStackId = -1;
        internal virtual Dialog CreateDialog(Bundle b) => null;
        internal void DialogDismissed()
        {
            if (Dismissed) return;
            Dismissed = true;
            if (Manager == null) return;
            if (BackStackId >= 0) Manager.PopBackStackTo(BackStackId);
            else Manager.Commit(new FragmentManagerCore.Tx(Manager).Op(FragmentManagerCore.OpKind.Remove, 0, this, null)); // removed after the caller returns, as Android commits it
        }
        internal virtual void OnDialogDismissed(IDialogInterface d) { }
        internal virtual void OnDialogCancelled(IDialogInterface d) { }
        internal void ShowDialogFragment(FragmentManagerCore m, FragmentManagerCore.Tx tx, string tag)
        {
            Dismissed = false;
            tx = tx ?? new FragmentManagerCore.Tx(m);
            tx.Op(FragmentManagerCore.OpKind.Add, 0, this, tag);
            BackStackId = m.Commit(tx);
        }
        internal void DismissDialogFragment() { if (DialogField != null) DialogField.Dismiss(); else DialogDismissed(); }
        sealed class DialogRelay : Java.Lang.Object, IDialogInterfaceOnDismissListener, IDialogInterfaceOnCancelListener
        {
            readonly FragmentBase _f; public DialogRelay(FragmentBase f) { _f = f; }
            public void OnDismiss(IDialogInterface d) { _f.OnDialogDismissed(d); _f.DialogDismissed(); }
            public void OnCancel(IDialogInterface d) => _f.OnDialogCancelled(d);
        }
        // Lifecycle moves, driven by FragmentManagerCore.
        internal void MoveTo(int target, FragmentManagerCore m)
        {
            while (State < target)
            {
                switch (State)
                {
                    case INITIALIZING:
                        HostActivity = m.Activity; Manager = m;
                        // This stub calls both overloads one after the other. On Android only
                        // OnAttach(Context) is called, and its base body calls OnAttach(Activity),
                        // so an override that skips base never reaches the Activity overload
                        // there.
                        OnAttach((Context)HostActivity); OnAttach(HostActivity);
                        OnCreate(null);
                        State = CREATED; break;
                    case CREATED: CreateView(m); State = ACTIVITY_CREATED; break;
                    case ACTIVITY_CREATED: OnStart(); if (IsDialogFragment && ShowsDialogField) DialogField?.Show(); State = STARTED; break;
                    case STARTED: OnResume(); State = RESUMED; break;
                }
            }
            while (State > target)
            {
                switch (State)
                {
                    case RESUMED: OnPause(); State = STARTED; break;
                    case STARTED: if (DialogField != null && DialogField.IsShowing) DialogField.Hide(); OnStop(); State = ACTIVITY_CREATED; break;
                    case ACTIVITY_CREATED: DestroyView(); State = CREATED; break;
                    case CREATED: OnDestroy(); OnDetach(); HostActivity = null; State = INITIALIZING; break;
                }
            }
        }
        void CreateView(FragmentManagerCore m)
        {
            ViewGroup container = null;
            if (ContainerId != 0 && !(IsDialogFragment && ShowsDialogField))
                container = m.FindContainer(ContainerId) as ViewGroup ?? throw new Java.Lang.IllegalArgumentException($"No view found for id 0x{ContainerId:x} ({ResourceIdManager.GetEntryName(ContainerId)}) for fragment {this}");
            if (IsDialogFragment && ShowsDialogField) { DialogField = CreateDialog(null); var r = new DialogRelay(this); DialogField.SetOnDismissListener(r); DialogField.SetOnCancelListener(r); }
            View = OnCreateView(LayoutInflater, container, null);
            if (View != null)
            {
                if (DialogField != null) { if (View.Parent == null) DialogField.SetContentView(View); }
                else if (container != null && View.Parent == null) container.AddView(View);
                if (Hidden) View.Visibility = ViewStates.Gone;
                OnViewCreated(View, null);
            }
            OnActivityCreated(null);
            OnViewStateRestored(null);
        }
        void DestroyView()
        {
            OnDestroyView();
            if (View?.Parent is ViewGroup p && DialogField == null) p.RemoveView(View);
            if (DialogField != null) { Dismissed = true; DialogField.Dismiss(); DialogField = null; }
            View = null;
        }
    }

    /// <summary>Fragment bookkeeping for one host (an activity, or a fragment's children): added fragments, pending
    /// transactions (run on the UI thread after commit), the back stack.</summary>
    internal sealed class FragmentManagerCore
    {
        internal enum OpKind { Add, Replace, Remove, Show, Hide, Attach, Detach }
        internal sealed class Tx
        {
            readonly FragmentManagerCore _m; internal Tx(FragmentManagerCore m) { _m = m; }
            internal readonly List<(OpKind kind, int container, FragmentBase f, string tag, List<FragmentBase> removed)> Ops = new List<(OpKind, int, FragmentBase, string, List<FragmentBase>)>();
            internal bool BackStack; internal string Name; internal int Id = -1; internal bool Committed;
            internal Tx Op(OpKind k, int container, FragmentBase f, string tag) { if (Committed) throw new Java.Lang.IllegalStateException("commit already called"); Ops.Add((k, container, f, tag, new List<FragmentBase>())); return this; }
        }
        internal readonly Activity Activity; readonly FragmentBase _parent;
        readonly List<FragmentBase> _added = new List<FragmentBase>();
        readonly List<Tx> _backStack = new List<Tx>();
        readonly List<Tx> _pending = new List<Tx>();
        internal readonly List<Action> BackStackListeners = new List<Action>();
        int _state, _nextId;
        internal FragmentManagerCore(Activity a, FragmentBase parent) { Activity = a; _parent = parent; }
        internal View FindContainer(int id)
        {
            if (_parent != null) return _parent.View?.FindViewById(id);
            return Activity.FindViewById(id) ?? ActivityHost.Dialogs.Select(d => d.FindViewById(id)).FirstOrDefault(v => v != null);
        }
        internal FragmentBase FindByTag(string tag) => tag == null ? null : _added.LastOrDefault(f => f.Tag == tag) ?? _backStack.SelectMany(t => t.Ops).Select(o => o.f).LastOrDefault(f => f.Tag == tag && f.Manager == this && !f.Removing);
        internal FragmentBase FindById(int id) => _added.LastOrDefault(f => f.ContainerId == id);
        internal IEnumerable<FragmentBase> MenuFragments() => _added.Where(f => f.HasOptionsMenu && f.MenuVisibility && !f.Hidden && f.State >= FragmentBase.CREATED).ToList();
        internal int Commit(Tx tx)
        {
            tx.Committed = true;
            if (tx.BackStack) tx.Id = _nextId++;
            lock (_pending) _pending.Add(tx);
            Looper.MainLooper.Post(() => ExecutePending());
            return tx.Id;
        }
        internal bool ExecutePending()
        {
            bool any = false;
            while (true)
            {
                Tx tx; lock (_pending) { if (_pending.Count == 0) break; tx = _pending[0]; _pending.RemoveAt(0); }
                Execute(tx, true); any = true;
            }
            return any;
        }
        internal void Execute(Tx tx, bool forward)
        {
            var ops = forward ? tx.Ops : Enumerable.Reverse(tx.Ops).ToList();
            foreach (var op in ops)
            {
                var f = op.f;
                switch (op.kind)
                {
                    case OpKind.Add when forward: AddFragment(f, op.container, op.tag); break;
                    case OpKind.Add: RemoveFragment(f); break;
                    case OpKind.Replace when forward:
                        foreach (var old in _added.Where(x => x.ContainerId == op.container && x != f).ToList()) { op.removed.Add(old); RemoveFragment(old); }
                        AddFragment(f, op.container, op.tag); break;
                    case OpKind.Replace: RemoveFragment(f); foreach (var old in op.removed) AddFragment(old, old.ContainerId, old.Tag); op.removed.Clear(); break;
                    case OpKind.Remove when forward: RemoveFragment(f); break;
                    case OpKind.Remove: AddFragment(f, f.ContainerId, f.Tag); break;
                    case OpKind.Show: case OpKind.Hide:
                        var hide = (op.kind == OpKind.Hide) == forward;
                        if (f.Hidden != hide) { f.Hidden = hide; if (f.View != null) f.View.Visibility = hide ? ViewStates.Gone : ViewStates.Visible; f.OnHiddenChanged(hide); if (f.HasOptionsMenu) Activity.InvalidateOptionsMenu(); }
                        break;
                    case OpKind.Detach: case OpKind.Attach:
                        var detach = (op.kind == OpKind.Detach) == forward;
                        if (detach && !f.Detached) { f.Detached = true; f.MoveTo(Math.Min(f.State, FragmentBase.CREATED), this); }
                        else if (!detach && f.Detached) { f.Detached = false; f.MoveTo(_state, this); }
                        break;
                }
            }
            if (forward && tx.BackStack) _backStack.Add(tx);
            if (tx.BackStack) foreach (var l in BackStackListeners.ToList()) l();
            ActivityHost.RaiseChanged();
        }
        void AddFragment(FragmentBase f, int container, string tag)
        {
            if (f.Manager != null && f.Manager != this && f.State > FragmentBase.INITIALIZING) throw new Java.Lang.IllegalStateException("Fragment already added: " + f);
            if (_added.Contains(f)) throw new Java.Lang.IllegalStateException("Fragment already added: " + f);
            f.Manager = this; f.Removing = false; f.ContainerId = container; if (tag != null) f.Tag = tag;
            _added.Add(f);
            if (f is Fragment af) Activity.OnAttachFragment(af);
            f.MoveTo(f.Detached ? Math.Min(_state, FragmentBase.CREATED) : _state, this);
            if (f.HasOptionsMenu) Activity.InvalidateOptionsMenu();
        }
        void RemoveFragment(FragmentBase f)
        {
            if (!_added.Remove(f)) return;
            f.Removing = true;
            f.MoveTo(FragmentBase.INITIALIZING, this);
            if (f.HasOptionsMenu) Activity.InvalidateOptionsMenu();
        }
        internal void DispatchState(int state)
        {
            _state = state;
            if (state >= FragmentBase.ACTIVITY_CREATED) ExecutePending();
            foreach (var f in _added.ToList()) f.MoveTo(f.Detached ? Math.Min(state, FragmentBase.CREATED) : state, this);
        }
        internal bool PopBackStackNow()
        {
            ExecutePending();
            if (_backStack.Count == 0) return false;
            var tx = _backStack[_backStack.Count - 1]; _backStack.RemoveAt(_backStack.Count - 1);
            Execute(tx, false);
            return true;
        }
        internal void PopBackStackTo(int id) => Looper.MainLooper.Post(() => { while (_backStack.Count > 0 && _backStack[_backStack.Count - 1].Id >= id) PopBackStackNow(); });
        internal bool PopBackStackNamed(string name, bool inclusive)
        {
            ExecutePending();
            var i = name == null ? _backStack.Count - 1 : _backStack.FindLastIndex(t => t.Name == name);
            if (i < 0) return false;
            if (!inclusive) i++;
            while (_backStack.Count > i) PopBackStackNow();
            return true;
        }
    }

    public class Fragment : FragmentBase
    {
        public Fragment() { }
        protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public Activity Activity => HostActivity;
        public virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
    }

    public class DialogFragment : Fragment, IDialogInterfaceOnCancelListener, IDialogInterfaceOnDismissListener
    {
        public DialogFragment() { IsDialogFragment = true; }
        protected DialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { IsDialogFragment = true; }
        public bool Cancelable { get; set; } = true;
        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);
        internal override Dialog CreateDialog(Bundle b) { var d = OnCreateDialog(b); d.SetCancelable(Cancelable); return d; }
        public virtual void Show(FragmentManager manager, string tag) => ShowDialogFragment(manager.Core, null, tag);
        public virtual int Show(FragmentTransaction transaction, string tag) { ShowDialogFragment(transaction.Core, transaction.Tx, tag); return BackStackId; }
        public virtual void OnCancel(IDialogInterface dialog) { }
        public virtual void OnDismiss(IDialogInterface dialog) { }
        internal override void OnDialogDismissed(IDialogInterface d) => OnDismiss(d);
        internal override void OnDialogCancelled(IDialogInterface d) => OnCancel(d);
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal readonly FragmentManagerCore Core;
        internal FragmentManager(FragmentManagerCore core) { Core = core; }
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(Core);
        public Fragment FindFragmentByTag(string tag) => Core.FindByTag(tag) as Fragment;
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        internal readonly FragmentManagerCore Core; internal readonly FragmentManagerCore.Tx Tx;
        internal FragmentTransaction(FragmentManagerCore core) { Core = core; Tx = new FragmentManagerCore.Tx(core); }
        FragmentTransaction O(FragmentManagerCore.OpKind k, int c, Fragment f, string tag) { Tx.Op(k, c, f, tag); return this; }
        public FragmentTransaction Remove(Fragment fragment) => O(FragmentManagerCore.OpKind.Remove, 0, fragment, null);
        public FragmentTransaction AddToBackStack(string name) { Tx.BackStack = true; Tx.Name = name; return this; }
    }

    // ---------------------------------------------------------------- host registry

    /// <summary>A request for another app (camera, file picker, viewer): the host answers it with Answer().</summary>
    public sealed class ExternalRequest
    {
        internal ExternalRequest(Activity a, object requester, Intent intent, int code) { Activity = a; Requester = requester; Intent = intent; RequestCode = code; }
        public Activity Activity { get; } public object Requester { get; } public Intent Intent { get; } public int RequestCode { get; }
        public bool ForResult => RequestCode >= 0;
    }

    /// <summary>
    /// What the device does for the app: it creates the Application, starts activities from intents and drives their
    /// lifecycles, keeps the activity stack, the open dialogs/popups/menus and the toasts shown, and answers requests for
    /// other apps and permissions. Every method may be called from any thread; work runs on the main Looper.
    /// </summary>
    public static class ActivityHost
    {
        static readonly List<Activity> _stack = new List<Activity>();
        static readonly List<Dialog> _dialogs = new List<Dialog>();
        static readonly List<object> _popups = new List<object>();
        static readonly List<string> _toasts = new List<string>();
        static readonly List<ExternalRequest> _external = new List<ExternalRequest>();
        public static Application Application { get; private set; }
        /// <summary>Creates activities from intents (default: the intent's class through its parameterless constructor).</summary>
        public static Func<Intent, Activity> ActivityFactory { get; set; } = i => (Activity)Activator.CreateInstance(i.ComponentType, true);
        /// <summary>Raised (on the UI thread) when activities, dialogs, popups, menus or toasts change.</summary>
        public static event Action Changed;
        public static event Action<string> ToastShown;
        /// <summary>Raised when the last activity finished (the app left the screen).</summary>
        public static event Action Exited;
        public static bool PermissionsGrantedByDefault { get; set; } = true;
        public static ISet<string> DeniedPermissions { get; } = new HashSet<string>();
        public static ISet<string> GrantedPermissions { get; } = new HashSet<string>();
        internal static bool IsGranted(string p) => GrantedPermissions.Contains(p) || (PermissionsGrantedByDefault && !DeniedPermissions.Contains(p));
        public static IReadOnlyList<Activity> Activities { get { lock (_stack) return _stack.ToList(); } }
        public static Activity Current { get { lock (_stack) return _stack.LastOrDefault(a => !a.IsFinishing); } }
        public static IReadOnlyList<Dialog> Dialogs { get { lock (_dialogs) return _dialogs.ToList(); } }
        /// <summary>Shown popup windows, list popups and popup/context menus (Android.Widget.PopupWindow, ListPopupWindow, PopupMenu, IMenu).</summary>
        public static IReadOnlyList<object> Popups { get { lock (_popups) return _popups.ToList(); } }
        public static IReadOnlyList<string> Toasts { get { lock (_toasts) return _toasts.ToList(); } }
        public static IReadOnlyList<ExternalRequest> ExternalRequests { get { lock (_external) return _external.ToList(); } }
        public static void ClearToasts() { lock (_toasts) _toasts.Clear(); }
        internal static void RaiseChanged() => Changed?.Invoke();
        internal static void AddDialog(Dialog d) { lock (_dialogs) { _dialogs.Remove(d); _dialogs.Add(d); } RaiseChanged(); }
        internal static void RemoveDialog(Dialog d) { lock (_dialogs) _dialogs.Remove(d); RaiseChanged(); }
        public static void AddPopup(object p) { lock (_popups) { _popups.Remove(p); _popups.Add(p); } RaiseChanged(); }
        public static void RemovePopup(object p) { lock (_popups) _popups.Remove(p); RaiseChanged(); }
        internal static void CloseMenu(IMenu m) => RemovePopup(m);
        internal static void AddToast(string text) { lock (_toasts) _toasts.Add(text); ToastShown?.Invoke(text); RaiseChanged(); }
        internal static void Lifecycle(Activity a, Action<Application.IActivityLifecycleCallbacks> call) { if (Application != null) foreach (var c in Application.Callbacks.ToList()) call(c); }
        /// <summary>Creates the app's Application class (its (IntPtr, JniHandleOwnership) or parameterless constructor), registers the
        /// app's Resource class from the same assembly, and runs OnCreate on the UI thread.</summary>
        public static Application CreateApplication(Type applicationType)
        {
            ResourceIdManager.EnsureRegistered(applicationType.Assembly);
            return Looper.MainLooper.Invoke(() =>
            {
                var ctor = applicationType.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(IntPtr), typeof(JniHandleOwnership) }, null);
                var app = (Application)(ctor != null ? ctor.Invoke(new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer }) : Activator.CreateInstance(applicationType, true));
                Application = app;
                app.OnCreate();
                return app;
            });
        }
        /// <summary>The activity types marked MainLauncher in an assembly.</summary>
        public static IReadOnlyList<Type> FindLaunchers(Assembly assembly) =>
            assembly.GetTypes().Where(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true).ToList();
        /// <summary>Starts an activity as the launcher does (on the UI thread, after pending work).</summary>
        public static void Launch(Type activityType) => Looper.MainLooper.Post(() => StartNow(new Intent(Application.Context, activityType).AddFlags(ActivityFlags.NewTask), null, -1));
        internal static void StartActivity(Context from, Intent intent, int requestCode, object requester)
        {
            if (intent == null) throw new Java.Lang.NullPointerException("intent");
            if (intent.ComponentType == null)
            {
                // An intent without an activity class is never resolved or refused here; it only
                // waits in ExternalRequests until the host answers it. Android starts the app that
                // handles it, or throws ActivityNotFoundException when none does.
                var a = from as Activity ?? Current;
                var r = new ExternalRequest(a, requester, intent.Target, requestCode);
                lock (_external) _external.Add(r);
                RaiseChanged();
                return;
            }
            if (!typeof(Activity).IsAssignableFrom(intent.ComponentType)) throw new ActivityNotFoundException("Unable to find explicit activity class " + intent.ComponentType);
            Looper.MainLooper.Post(() => StartNow(intent, requester, requestCode));
        }
        internal static ComponentName ResolveExternal(Intent intent) => new ComponentName("stand-in.host", intent.Action ?? "");
        /// <summary>Answers a request for another app: the requester's OnActivityResult runs (when it asked for a result).</summary>
        public static void Answer(ExternalRequest request, Result result, Intent data = null)
        {
            lock (_external) _external.Remove(request);
            if (request.ForResult && request.Activity != null)
                Looper.MainLooper.Post(() => DeliverResult(request.Activity, request.Requester, request.RequestCode, result, data));
            RaiseChanged();
        }
        static void DeliverResult(Activity a, object requester, int code, Result result, Intent data)
        {
            if (requester is Android.Support.V4.App.Fragment sf && a is Android.Support.V4.App.FragmentActivity fa)
                fa.DeliverFragmentResult(sf, code, result, data);
            else a.DeliverResult(requester, code, result, data);
        }
        static void StartNow(Intent intent, object requester, int requestCode)
        {
            var prev = Current;
            // ClearTask finishes every activity here even when NewTask is not set. Android honours
            // FLAG_ACTIVITY_CLEAR_TASK only together with FLAG_ACTIVITY_NEW_TASK.
            if ((intent.Flags & ActivityFlags.ClearTask) != 0) foreach (var old in Activities) old.Finish();
            else if ((intent.Flags & ActivityFlags.ClearTop) != 0)
            {
                var existing = Activities.LastOrDefault(x => x.GetType() == intent.ComponentType && !x.IsFinishing);
                // The existing instance is finished and recreated along with everything above it,
                // even when SingleTop is also set. With SingleTop and ClearTop together, Android
                // keeps that instance and calls its OnNewIntent instead.
                if (existing != null) foreach (var old in Activities.SkipWhile(x => x != existing)) old.Finish();
            }
            else if ((intent.Flags & ActivityFlags.SingleTop) != 0 && prev?.GetType() == intent.ComponentType) { prev.PerformNewIntent(intent); return; }
            var a = ActivityFactory(intent);
            a.Intent = intent;
            a.Caller = requester is Activity || requester is FragmentBase ? requester : null;
            a.RequestCodeFromCaller = requestCode;
            if (prev != null && prev.State == Activity.St.Resumed) prev.PerformPause();
            lock (_stack) _stack.Add(a);
            a.PerformCreate(null);
            a.PerformStart();
            CallProtected(a, "OnPostCreate", (Bundle)null);
            a.PerformResume();
            RaiseChanged();
            if (prev != null && !prev.IsFinishing)
            {
                prev.PerformStop();
                if (prev.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true || (prev.Intent?.Flags & ActivityFlags.NoHistory) != 0) prev.Finish();
            }
        }
        static void CallProtected(Activity a, string name, Bundle b) => typeof(Activity).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(a, new object[] { b });
        internal static void Destroy(Activity a)
        {
            bool wasTop = Current == null || a == _stack.LastOrDefault();
            if (a.State == Activity.St.Resumed) a.PerformPause();
            a.PerformStop();
            a.PerformDestroy();
            lock (_stack) _stack.Remove(a);
            foreach (var d in Dialogs.Where(d => d.Context == a)) d.Dismiss();
            var top = Current;
            if (top != null && wasTop && top.State != Activity.St.Resumed)
            {
                if (a.RequestCodeFromCaller >= 0 && a.Caller != null && (a.Caller == top || (a.Caller as FragmentBase)?.HostActivity == top))
                    DeliverResult(top, a.Caller, a.RequestCodeFromCaller, a.ResultCode, a.ResultData);
                if (top.State == Activity.St.Stopped) top.PerformRestart();
                top.PerformResume();
            }
            RaiseChanged();
            if (Activities.Count == 0) Exited?.Invoke();
        }
        internal static void RequestPermissions(Activity a, string[] permissions, int requestCode, object requester = null)
        {
            // Each permission is answered at once from the host's granted and denied sets, and the
            // user is never prompted. Android shows the system prompt for permissions not yet
            // granted and reports the user's choice.
            var results = permissions.Select(p => IsGranted(p) ? Permission.Granted : Permission.Denied).ToArray();
            Looper.MainLooper.Post(() => a.DeliverPermissions(requester, requestCode, permissions, results));
        }
        /// <summary>The back key: closes the top popup or dialog, else the current activity's OnBackPressed.</summary>
        public static void Back() => Looper.MainLooper.Post(() =>
        {
            var popup = Popups.LastOrDefault();
            if (popup != null) { Dismiss(popup); return; }
            var d = Dialogs.LastOrDefault();
            if (d != null) { d.OnBackPressed(); return; }
            Current?.OnBackPressed();
        });
        static void Dismiss(object popup)
        {
            switch (popup)
            {
                case PopupWindow p: p.Dismiss(); break;
                case ListPopupWindow l: l.Dismiss(); break;
                case PopupMenu m: m.Dismiss(); break;
                default: RemovePopup(popup); break;
            }
        }
    }
}
