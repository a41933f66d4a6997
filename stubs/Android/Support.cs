// Stand-in for the Android platform, written for this project: the Android Support libraries the app uses
// (V4 fragments/compat/widgets, V7 AppCompat activity/action bar/toolbar/search view/card view, Design widgets,
// ConstraintLayout), built on the stand-in's views, activities and fragment machinery.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.App
{
    public class FragmentActivity : Android.App.Activity
    {
        internal readonly FragmentManagerCore SupportFragments;
        FragmentManager _sfm;
        public FragmentActivity() { SupportFragments = new FragmentManagerCore(this, null); }
        protected FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { SupportFragments = new FragmentManagerCore(this, null); }
        public FragmentManager SupportFragmentManager => _sfm ?? (_sfm = new FragmentManager(SupportFragments));
        // No configuration change ever recreates an activity here, so nothing is retained.
        public Java.Lang.Object LastCustomNonConfigurationInstance => null;
        public virtual Java.Lang.Object OnRetainCustomNonConfigurationInstance() => null;
        protected override void OnCreate(Bundle savedInstanceState) { base.OnCreate(savedInstanceState); SupportFragments.DispatchState(FragmentBase.CREATED); }
        internal override void DispatchFragments(int state) { base.DispatchFragments(state); SupportFragments.DispatchState(state); }
        internal override IEnumerable<FragmentBase> MenuFragments() => base.MenuFragments().Concat(SupportFragments.MenuFragments());
        // Results for a fragment's request reach the activity with the fragment's index in the upper bits, as on the device.
        readonly List<Fragment> _requesters = new List<Fragment>();
        internal void DeliverFragmentResult(Fragment f, int requestCode, Android.App.Result result, Intent data)
        {
            var i = _requesters.IndexOf(f); if (i < 0) { _requesters.Add(f); i = _requesters.Count - 1; }
            // Request codes wider than 16 bits lose their high bits here without complaint, where
            // the support library's FragmentActivity throws IllegalArgumentException for them.
            OnActivityResult(((i + 1) << 16) + (requestCode & 0xffff), result, data);
        }
        protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
        {
            var index = (requestCode >> 16) - 1;
            if (index >= 0 && index < _requesters.Count) _requesters[index].OnActivityResult(requestCode & 0xffff, (int)resultCode, data);
            base.OnActivityResult(requestCode, resultCode, data);
        }
    }

    public class Fragment : FragmentBase
    {
        public Fragment() { }
        protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public FragmentActivity Activity => HostActivity as FragmentActivity;
        public FragmentManager FragmentManager => Manager == null ? null : new FragmentManager(Manager);
        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }
    }

    public class DialogFragment : Fragment, IDialogInterfaceOnCancelListener, IDialogInterfaceOnDismissListener
    {
        public DialogFragment() { IsDialogFragment = true; }
        protected DialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { IsDialogFragment = true; }
        public Dialog Dialog => DialogField;
        public bool Cancelable { get; set; } = true;
        public int Theme { get; private set; }
        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity, Theme);
        internal override Dialog CreateDialog(Bundle b) { var d = OnCreateDialog(b); d.SetCancelable(Cancelable); return d; }
        public virtual void Show(FragmentManager manager, string tag) => ShowDialogFragment(manager.Core, null, tag);
        public virtual void DismissAllowingStateLoss() => DismissDialogFragment();
        public virtual void OnCancel(IDialogInterface dialog) { }
        public virtual void OnDismiss(IDialogInterface dialog) { }
        internal override void OnDialogDismissed(IDialogInterface d) => OnDismiss(d);
        internal override void OnDialogCancelled(IDialogInterface d) => OnCancel(d);
    }

    public class FragmentManager : Java.Lang.Object
    {
        public const int PopBackStackInclusive = 1;
        internal readonly FragmentManagerCore Core;
        internal FragmentManager(FragmentManagerCore core) { Core = core; }
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(Core);
        public Fragment FindFragmentByTag(string tag) => Core.FindByTag(tag) as Fragment;
        public Fragment FindFragmentById(int id) => Core.FindById(id) as Fragment;
        public bool PopBackStackImmediate(string name, int flags) => Core.PopBackStackNamed(name, (flags & 1) != 0);
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        internal readonly FragmentManagerCore Core; internal readonly FragmentManagerCore.Tx Tx;
        internal FragmentTransaction(FragmentManagerCore core) { Core = core; Tx = new FragmentManagerCore.Tx(core); }
        FragmentTransaction O(FragmentManagerCore.OpKind k, int c, Fragment f, string tag) { Tx.Op(k, c, f, tag); return this; }
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => O(FragmentManagerCore.OpKind.Replace, containerViewId, fragment, null);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => O(FragmentManagerCore.OpKind.Replace, containerViewId, fragment, tag);
        public FragmentTransaction Remove(Fragment fragment) => O(FragmentManagerCore.OpKind.Remove, 0, fragment, null);
        public FragmentTransaction AddToBackStack(string name) { Tx.BackStack = true; Tx.Name = name; return this; }
        public int Commit() => Core.Commit(Tx);
        /// <summary>
        /// This does exactly what Commit does; the library's Commit throws IllegalStateException
        /// once the activity's state is saved, and only CommitAllowingStateLoss skips that check.
        /// </summary>
        public int CommitAllowingStateLoss() => Core.Commit(Tx);
    }

    public static class ActivityCompat
    {
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode) => activity.RequestPermissions(permissions, requestCode);
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static int GetColor(Context context, int id) => context.Resources.GetColor(id).ToArgb();
        public static Drawable GetDrawable(Context context, int id) => context.Resources.GetDrawable(id);
        public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
    }
}

namespace Android.Support.V4.Graphics.Drawable { public static class DrawableCompat { } }

namespace Android.Support.V4.View
{
    public static class GravityCompat { public const int Start = 8388611, End = 8388613; }

    /// <summary>
    /// Only a plain view group in this stub: there is no adapter, no current item and no
    /// page-change listener, all of which the support ViewPager has.
    /// </summary>
    public class ViewPager : Android.Views.ViewGroup
    {
        public ViewPager(Context context) : base(context) { }
        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Android.Support.V4.View.Animation
{
    /// <summary>
    /// These three reuse the platform's accelerate/decelerate curves, while the support
    /// interpolators follow fixed cubic Bezier curves, so animation timing is close but not
    /// identical.
    /// </summary>
    public class FastOutSlowInInterpolator : Android.Views.Animations.AccelerateDecelerateInterpolator { }
    public class FastOutLinearInInterpolator : Android.Views.Animations.AccelerateInterpolator { }
    public class LinearOutSlowInInterpolator : Android.Views.Animations.DecelerateInterpolator { }
}

namespace Android.Support.V4.Widget
{
    /// <summary>A drawer container: the first child is the content, children with layout_gravity start/end are drawers
    /// (open/closed state only); listeners hear open/close at once.</summary>
    public class DrawerLayout : Android.Views.ViewGroup
    {
        public const int LockModeUnlocked = 0, LockModeLockedClosed = 1, LockModeLockedOpen = 2;
        public interface IDrawerListener : IJavaObject { void OnDrawerClosed(Android.Views.View drawerView); void OnDrawerOpened(Android.Views.View drawerView); void OnDrawerSlide(Android.Views.View drawerView, float slideOffset); }
        public class DrawerClosedEventArgs : EventArgs { public DrawerClosedEventArgs(Android.Views.View v) { DrawerView = v; } public Android.Views.View DrawerView { get; } }
        public class DrawerOpenedEventArgs : EventArgs { public DrawerOpenedEventArgs(Android.Views.View v) { DrawerView = v; } public Android.Views.View DrawerView { get; } }
        public new class LayoutParams : MarginLayoutParams
        {
            public int Gravity;
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { if (source is LayoutParams d) Gravity = d.Gravity; else if (source is FrameLayout.LayoutParams f && (int)f.Gravity != -1) Gravity = (int)f.Gravity; }
            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs) { var g = attrs?.GetAttributeValue(XmlAttributeSet.AndroidNs, "layout_gravity"); if (g != null) Gravity = g.Contains("start") || g.Contains("left") ? Android.Support.V4.View.GravityCompat.Start : g.Contains("end") || g.Contains("right") ? Android.Support.V4.View.GravityCompat.End : 0; }
        }
        readonly List<IDrawerListener> _listeners = new List<IDrawerListener>();
        readonly HashSet<Android.Views.View> _open = new HashSet<Android.Views.View>();
        readonly Dictionary<int, int> _lock = new Dictionary<int, int>();
        public DrawerLayout(Context context) : base(context) { }
        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);
        protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams(p);
        protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;
        public event EventHandler<DrawerClosedEventArgs> DrawerClosed;
        public event EventHandler<DrawerOpenedEventArgs> DrawerOpened;
        public void AddDrawerListener(IDrawerListener l) => _listeners.Add(l);
        public void RemoveDrawerListener(IDrawerListener l) => _listeners.Remove(l);
        /// <summary>
        /// The scrim color is ignored, since this stub draws nothing over the content when a drawer
        /// opens.
        /// </summary>
        public void SetScrimColor(int color) { }
        public void SetDrawerLockMode(int lockMode) { _lock[0] = lockMode; if (lockMode == LockModeLockedOpen) foreach (var d in Drawers) Open(d); else if (lockMode == LockModeLockedClosed) foreach (var d in Drawers) Close(d); }
        /// <summary>
        /// A single lock mode is stored for every edge, and edgeGravity is ignored, where the
        /// library keeps a separate lock mode for the left, right, start and end edges.
        /// </summary>
        public int GetDrawerLockMode(int edgeGravity) => _lock.TryGetValue(0, out var m) ? m : LockModeUnlocked;
        /// <summary>The drawer children (those with a start/end layout gravity).</summary>
        public IEnumerable<Android.Views.View> Drawers => Enumerable.Range(0, ChildCount).Select(GetChildAt).Where(c => (c.LayoutParameters as LayoutParams)?.Gravity != 0);
        Android.Views.View Drawer(int gravity) => Drawers.FirstOrDefault(d => ((LayoutParams)d.LayoutParameters).Gravity == gravity || gravity == 3 && ((LayoutParams)d.LayoutParameters).Gravity == Android.Support.V4.View.GravityCompat.Start || gravity == 5 && ((LayoutParams)d.LayoutParameters).Gravity == Android.Support.V4.View.GravityCompat.End);
        public bool IsDrawerOpen(Android.Views.View drawer) => drawer != null && _open.Contains(drawer);
        public bool IsDrawerOpen(int gravity) => IsDrawerOpen(Drawer(gravity));
        public void OpenDrawer(Android.Views.View drawer) => Open(drawer);
        public void OpenDrawer(Android.Views.View drawer, bool animate) => Open(drawer);
        /// <summary>
        /// This stub refuses to close a drawer locked open, but the library locks only the user's
        /// gestures and still lets the app close such a drawer from code.
        /// </summary>
        public void CloseDrawer(Android.Views.View drawer) { if (GetDrawerLockMode(0) != LockModeLockedOpen) Close(drawer); }
        public void CloseDrawers() { foreach (var d in _open.ToList()) CloseDrawer(d); }
        void Open(Android.Views.View d)
        {
            if (d == null || !_open.Add(d)) return;
            foreach (var l in _listeners.ToList()) { l.OnDrawerSlide(d, 1f); l.OnDrawerOpened(d); }
            DrawerOpened?.Invoke(this, new DrawerOpenedEventArgs(d));
        }
        void Close(Android.Views.View d)
        {
            if (d == null || !_open.Remove(d)) return;
            foreach (var l in _listeners.ToList()) { l.OnDrawerSlide(d, 0f); l.OnDrawerClosed(d); }
            DrawerClosed?.Invoke(this, new DrawerClosedEventArgs(d));
        }
    }

    public class SwipeRefreshLayout : Android.Views.ViewGroup
    {
        public interface IOnRefreshListener : IJavaObject { void OnRefresh(); }
        IOnRefreshListener _l;
        public SwipeRefreshLayout(Context context) : base(context) { }
        public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public bool Refreshing { get; set; }
        public void SetOnRefreshListener(IOnRefreshListener l) => _l = l;
        public event EventHandler Refresh;
        public void SetColorSchemeResources(params int[] colorResIds) { }
        /// <summary>Host helper: the pull-to-refresh gesture (when enabled): shows the indicator and tells the listener.</summary>
        public void PerformRefresh() { if (!Enabled || Refreshing) return; Refreshing = true; _l?.OnRefresh(); Refresh?.Invoke(this, EventArgs.Empty); }
    }

    public class NestedScrollView : FrameLayout
    {
        public interface IOnScrollChangeListener : IJavaObject { void OnScrollChange(NestedScrollView v, int scrollX, int scrollY, int oldScrollX, int oldScrollY); }
        public NestedScrollView(Context context) : base(context) { }
        public NestedScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /// <summary>
        /// Any child makes this true in both directions, whatever the content height or scroll
        /// position, while the library answers from the actual scroll range.
        /// </summary>
        public override bool CanScrollVertically(int direction) => ChildCount > 0;
    }
}

namespace Android.Support.V7.Graphics.Drawable
{
    public class DrawerArrowDrawable : Android.Graphics.Drawables.Drawable
    {
        /// <summary>
        /// Nothing is drawn; Progress is only stored, so the arrow's state can be read but never
        /// seen.
        /// </summary>
        public DrawerArrowDrawable(Context context) { }
        public float Progress { get; set; }
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        ActionBar _bar;
        public AppCompatActivity() { }
        protected AppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public ActionBar SupportActionBar => _bar;
        /// <summary>Makes the toolbar the action bar: its title and navigation (home) button, and the options menu in it.</summary>
        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            _bar = toolbar == null ? null : new ActionBar(this, toolbar);
            if (toolbar != null)
            {
                if (Title != null && toolbar.Title == null) toolbar.Title = Title;
                toolbar.NavigationClick += (s, e) => { if (_bar.HomeAsUp) PerformHomeSelected(); };
            }
            InvalidateOptionsMenu();
        }
        internal override void OptionsMenuBuilt(IMenu menu) => _bar?.Toolbar.SetActionMenu(menu as MenuImpl);
        protected override void OnTitleChanged(Java.Lang.ICharSequence title, Color color) { base.OnTitleChanged(title, color); if (_bar != null && _bar.ShowTitle) _bar.Toolbar.Title = title?.ToString(); }
        public override MenuInflater MenuInflater => new MenuInflater(this);
    }

    public class ActionBar : Java.Lang.Object
    {
        internal readonly Android.Support.V7.Widget.Toolbar Toolbar; readonly Context _ctx;
        internal bool HomeAsUp, ShowTitle = true;
        internal ActionBar(Context ctx, Android.Support.V7.Widget.Toolbar toolbar) { _ctx = ctx; Toolbar = toolbar; }
        public string Title { get => Toolbar.Title; set => Toolbar.Title = value; }
        public Context ThemedContext => _ctx;
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { HomeAsUp = showHomeAsUp; if (showHomeAsUp && Toolbar.NavigationIcon == null) Toolbar.NavigationIcon = new BitmapDrawable { Name = "up" }; else if (!showHomeAsUp) Toolbar.NavigationIcon = null; }
        public void SetDisplayShowTitleEnabled(bool showTitle) { ShowTitle = showTitle; Toolbar.Title = showTitle ? (_ctx as Android.App.Activity)?.Title : null; }
        public void SetHomeAsUpIndicator(Android.Graphics.Drawables.Drawable indicator) { if (HomeAsUp) Toolbar.NavigationIcon = indicator; }
    }

    /// <summary>Ties a drawer to the action bar's home button: home opens/closes the drawer; drawer events reach the overrides.</summary>
    public class ActionBarDrawerToggle : Java.Lang.Object, Android.Support.V4.Widget.DrawerLayout.IDrawerListener
    {
        readonly Android.App.Activity _activity; readonly Android.Support.V4.Widget.DrawerLayout _drawer;
        public ActionBarDrawerToggle(Android.App.Activity activity, Android.Support.V4.Widget.DrawerLayout drawerLayout, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        { _activity = activity; _drawer = drawerLayout; DrawerArrowDrawable = new Android.Support.V7.Graphics.Drawable.DrawerArrowDrawable(activity); }
        protected ActionBarDrawerToggle(IntPtr javaReference, JniHandleOwnership transfer) { }
        public Android.Support.V7.Graphics.Drawable.DrawerArrowDrawable DrawerArrowDrawable { get; set; }
        public bool DrawerIndicatorEnabled { get; set; } = true;
        public void SyncState() => DrawerArrowDrawable.Progress = _drawer.Drawers.Any(_drawer.IsDrawerOpen) ? 1 : 0;
        public bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item == null || item.ItemId != Android.Resource.Id.Home || !DrawerIndicatorEnabled) return false;
            Toggle();
            return true;
        }
        void Toggle()
        {
            // Unlike the library's toggle, which still closes a drawer locked closed and opens one
            // that is unlocked or locked open, any lock at all blocks the toggle here, and it acts
            // on the first drawer child whatever its edge instead of the start drawer.
            if (_drawer.GetDrawerLockMode(0) != Android.Support.V4.Widget.DrawerLayout.LockModeUnlocked) return;
            var d = _drawer.Drawers.FirstOrDefault(); if (d == null) return;
            if (_drawer.IsDrawerOpen(d)) _drawer.CloseDrawer(d); else _drawer.OpenDrawer(d);
        }
        public virtual void OnDrawerClosed(Android.Views.View drawerView) => DrawerArrowDrawable.Progress = 0;
        public virtual void OnDrawerOpened(Android.Views.View drawerView) => DrawerArrowDrawable.Progress = 1;
        public virtual void OnDrawerSlide(Android.Views.View drawerView, float slideOffset) => DrawerArrowDrawable.Progress = slideOffset;
    }
}

namespace Android.Support.V7.View.Menu { public sealed class MenuBuilder : MenuImpl { public MenuBuilder(Context context) : base(context) { } } }

namespace Android.Support.V7.Widget
{
    /// <summary>A toolbar: title, navigation button (NavigationClick) and a menu of its own (or the activity's options menu when it is the action bar).</summary>
    public class Toolbar : ViewGroup
    {
        public class NavigationClickEventArgs : EventArgs { public NavigationClickEventArgs(Android.Views.View v) { View = v; } public Android.Views.View View { get; } }
        public class MenuItemClickEventArgs : EventArgs { public MenuItemClickEventArgs(bool handled, IMenuItem item) { Handled = handled; Item = item; } public bool Handled { get; set; } public IMenuItem Item { get; } }
        public new class LayoutParams : Android.Support.V7.App.ActionBarLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs) { }
        }
        MenuImpl _own, _action;
        public Toolbar(Context context) : base(context) { }
        public Toolbar(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
        public Toolbar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Title = XmlAttributeSet.Text(attrs?.GetAttributeValue(XmlAttributeSet.AutoNs, "title") ?? attrs?.GetAttributeValue(XmlAttributeSet.AndroidNs, "title"));
            Subtitle = XmlAttributeSet.Text(attrs?.GetAttributeValue(XmlAttributeSet.AutoNs, "subtitle"));
            var nav = attrs?.GetAttributeValue(XmlAttributeSet.AutoNs, "navigationIcon"); if (nav != null) NavigationIcon = new BitmapDrawable { Name = nav };
            var menu = attrs?.GetAttributeValue(XmlAttributeSet.AutoNs, "menu"); if (menu != null) InflateMenu(ResourceIdManager.Resolve(menu));
        }
        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);
        protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams(p);
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public Java.Lang.ICharSequence TitleFormatted { get => Title == null ? null : new Java.Lang.String(Title); set => Title = value?.ToString(); }
        public Android.Graphics.Drawables.Drawable NavigationIcon { get; set; }
        public void SetNavigationIcon(int resId) => NavigationIcon = resId == 0 ? null : Resources.GetDrawable(resId);
        public event EventHandler<NavigationClickEventArgs> NavigationClick;
        /// <summary>Host helper: the navigation (up/drawer) button.</summary>
        public bool PerformNavigationClick() { if (NavigationClick == null) return false; NavigationClick(this, new NavigationClickEventArgs(this)); return true; }
        /// <summary>The toolbar's menu: the activity's options menu when this is the action bar, else its own.</summary>
        public IMenu Menu => _action ?? _own ?? (_own = new MenuImpl(Context, Dispatch));
        public void InflateMenu(int resId) { var m = _own ?? (_own = new MenuImpl(Context, Dispatch)); new MenuInflater(Context).Inflate(resId, m); ActivityHost.RaiseChanged(); }
        internal void SetActionMenu(MenuImpl m) => _action = m;
        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;
        bool Dispatch(IMenuItem item)
        {
            if (MenuItemClick != null) { var a = new MenuItemClickEventArgs(true, item); MenuItemClick(this, a); return a.Handled; }
            return false;
        }
    }
}

namespace Android.Support.V7.App
{
    public class ActionBarLayoutParams : ViewGroup.MarginLayoutParams
    {
        public ActionBarLayoutParams(int width, int height) : base(width, height) { }
        public ActionBarLayoutParams(ViewGroup.LayoutParams source) : base(source) { }
        public ActionBarLayoutParams(Context c, IAttributeSet attrs) : base(c, attrs) { }
    }
}

namespace Android.Support.V7.Widget
{
    public class SearchView : LinearLayout
    {
        public class QueryTextChangeEventArgs : EventArgs { public QueryTextChangeEventArgs(bool handled, string newText) { Handled = handled; NewText = newText; } public bool Handled { get; set; } public string NewText { get; } }
        public class QueryTextSubmitEventArgs : EventArgs { public QueryTextSubmitEventArgs(bool handled, string query) { Handled = handled; Query = query; } public bool Handled { get; set; } public string Query { get; } }
        string _q = "";
        public SearchView(Context context) : base(context) { }
        public SearchView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public string Query => _q;
        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;
        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;
        /// <summary>Typing into the search field (and, with submit, pressing search) as the user does.</summary>
        public void SetQuery(string query, bool submit)
        {
            query = query ?? "";
            if (query != _q)
            {
                _q = query;
                QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(true, _q));
            }
            // Submitting raises QueryTextSubmit even for an empty or blank query; the library's
            // SearchView submits only when the trimmed text is non-empty.
            if (submit) QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(true, _q));
        }
    }

    public class CardView : FrameLayout
    {
        public CardView(Context context) : base(context) { }
        public CardView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected CardView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public float CardElevation { get; set; }
    }
}

namespace Android.Support.Design.Widget
{
    public class CoordinatorLayout : FrameLayout
    {
        public new class LayoutParams : FrameLayout.LayoutParams
        {
            public int AnchorId = -1;
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs) { var a = attrs?.GetAttributeValue(XmlAttributeSet.AutoNs, "layout_anchor"); if (a != null) AnchorId = ResourceIdManager.Resolve(a); }
        }
        public CoordinatorLayout(Context context) : base(context) { }
        public CoordinatorLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);
        protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams(p);
        protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;
        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
    }
    public class AppBarLayout : LinearLayout
    {
        public AppBarLayout(Context context) : base(context) { Orientation = Android.Widget.Orientation.Vertical; }
        public AppBarLayout(Context context, IAttributeSet attrs) : base(context, attrs) { Orientation = Android.Widget.Orientation.Vertical; }
    }

    public class FloatingActionButton : ImageButton
    {
        public abstract class OnVisibilityChangedListener : Java.Lang.Object { public virtual void OnShown(FloatingActionButton fab) { } public virtual void OnHidden(FloatingActionButton fab) { } }
        public FloatingActionButton(Context context) : base(context) { }
        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected FloatingActionButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public float CompatElevation { get; set; }
        public void Show() => Show(null);
        public void Hide() => Hide(null);
        public void Show(OnVisibilityChangedListener l) { Visibility = ViewStates.Visible; l?.OnShown(this); }
        /// <summary>
        /// Hiding leaves the button Invisible at once, so it still takes its layout space, while
        /// the library's Hide animates and ends with the button Gone.
        /// </summary>
        public void Hide(OnVisibilityChangedListener l) { Visibility = ViewStates.Invisible; l?.OnHidden(this); }
    }

    /// <summary>Tabs with text; the first tab added is selected; selecting one raises TabSelected/TabUnselected/TabReselected.</summary>
    public class TabLayout : HorizontalScrollView
    {
        public sealed class Tab : Java.Lang.Object
        {
            internal TabLayout Parent; string _text;
            public string Text { get => _text; set { _text = value; ActivityHost.RaiseChanged(); } }
            public Tab SetText(string text) { Text = text; return this; }
            public void Select() => Parent?.SelectTab(this);
        }
        public interface IOnTabSelectedListener : IJavaObject { void OnTabSelected(Tab tab); void OnTabUnselected(Tab tab); void OnTabReselected(Tab tab); }
        public class TabSelectedEventArgs : EventArgs { public TabSelectedEventArgs(Tab t) { Tab = t; } public Tab Tab { get; } }
        public class TabUnselectedEventArgs : EventArgs { public TabUnselectedEventArgs(Tab t) { Tab = t; } public Tab Tab { get; } }
        public class TabReselectedEventArgs : EventArgs { public TabReselectedEventArgs(Tab t) { Tab = t; } public Tab Tab { get; } }
        readonly List<Tab> _tabs = new List<Tab>(); readonly List<IOnTabSelectedListener> _listeners = new List<IOnTabSelectedListener>();
        public TabLayout(Context context) : base(context) { }
        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        internal Tab SelectedTab { get; private set; }
        public int SelectedTabPosition => SelectedTab == null ? -1 : _tabs.IndexOf(SelectedTab);
        public IReadOnlyList<Tab> Tabs => _tabs;
        public Tab NewTab() => new Tab { Parent = this };
        public void AddTab(Tab tab) => AddTab(tab, _tabs.Count == 0);
        public void AddTab(Tab tab, bool setSelected) { tab.Parent = this; _tabs.Add(tab); if (setSelected) SelectTab(tab); ActivityHost.RaiseChanged(); }
        public Tab GetTabAt(int index) => index >= 0 && index < _tabs.Count ? _tabs[index] : null;
        public event EventHandler<TabSelectedEventArgs> TabSelected;
        public event EventHandler<TabUnselectedEventArgs> TabUnselected;
        public event EventHandler<TabReselectedEventArgs> TabReselected;
        internal void SelectTab(Tab tab)
        {
            var old = SelectedTab;
            // Reselecting the current tab raises only the reselected callbacks, as in the library;
            // passing null when nothing is selected raises nothing.
            if (old == tab) { if (tab != null) { foreach (var l in _listeners.ToList()) l.OnTabReselected(tab); TabReselected?.Invoke(this, new TabReselectedEventArgs(tab)); } return; }
            SelectedTab = tab;
            if (old != null) { foreach (var l in _listeners.ToList()) l.OnTabUnselected(old); TabUnselected?.Invoke(this, new TabUnselectedEventArgs(old)); }
            if (tab != null) { foreach (var l in _listeners.ToList()) l.OnTabSelected(tab); TabSelected?.Invoke(this, new TabSelectedEventArgs(tab)); }
            ActivityHost.RaiseChanged();
        }
    }

    /// <summary>Bottom navigation: a menu (from the layout's menu attribute) and a selected item; selecting raises NavigationItemSelected.</summary>
    public class BottomNavigationView : FrameLayout
    {
        public class NavigationItemSelectedEventArgs : EventArgs { public NavigationItemSelectedEventArgs(bool handled, IMenuItem item) { Handled = handled; Item = item; } public bool Handled { get; set; } public IMenuItem Item { get; } }
        readonly MenuImpl _menu; int _selected;
        public BottomNavigationView(Context context) : this(context, null) { }
        public BottomNavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _menu = new MenuImpl(context, Select);
            var m = attrs?.GetAttributeValue(XmlAttributeSet.AutoNs, "menu"); if (m != null) InflateMenu(ResourceIdManager.Resolve(m));
        }
        public IMenu Menu => _menu;
        public void InflateMenu(int resId) { new MenuInflater(Context).Inflate(resId, _menu); if (_menu.Size() > 0) _selected = _menu.GetItem(0).ItemId; }
        /// <summary>
        /// Setting an id not in the menu is ignored. Setting the current id raises
        /// NavigationItemSelected again, where the library would report a reselection instead.
        /// </summary>
        public int SelectedItemId { get => _selected; set { var item = _menu.FindItem(value); if (item != null) Select(item); } }
        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;
        bool Select(IMenuItem item)
        {
            bool ok = true;
            if (NavigationItemSelected != null) { var a = new NavigationItemSelectedEventArgs(true, item); NavigationItemSelected(this, a); ok = a.Handled; }
            if (ok) { _selected = item.ItemId; for (int i = 0; i < _menu.Size(); i++) _menu.GetItem(i).SetChecked(_menu.GetItem(i) == item); }
            return ok;
        }
    }

    public class NavigationView : FrameLayout
    {
        public class NavigationItemSelectedEventArgs : EventArgs { public NavigationItemSelectedEventArgs(bool handled, IMenuItem item) { Handled = handled; MenuItem = item; } public bool Handled { get; set; } public IMenuItem MenuItem { get; } }
        readonly MenuImpl _menu;
        public NavigationView(Context context) : this(context, null) { }
        public NavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _menu = new MenuImpl(context, i => { var a = new NavigationItemSelectedEventArgs(true, i); NavigationItemSelected?.Invoke(this, a); return a.Handled; });
            var m = attrs?.GetAttributeValue(XmlAttributeSet.AutoNs, "menu"); if (m != null) new MenuInflater(context).Inflate(ResourceIdManager.Resolve(m), _menu);
        }
        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;
    }

    public class TextInputLayout : LinearLayout
    {
        // Java field name: the app reaches it through Java reflection (GetDeclaredField("mDefaultTextColor")).
#pragma warning disable CS0169
        ColorStateList mDefaultTextColor;
#pragma warning restore CS0169
        string _hint, _error;
        public TextInputLayout(Context context) : base(context) { Orientation = Android.Widget.Orientation.Vertical; }
        public TextInputLayout(Context context, IAttributeSet attrs) : base(context, attrs) { Orientation = Android.Widget.Orientation.Vertical; _hint = XmlAttributeSet.Text(attrs?.GetAttributeValue(XmlAttributeSet.AndroidNs, "hint")); }
        protected TextInputLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public EditText EditText { get; private set; }
        public override void AddView(Android.Views.View child, int index, ViewGroup.LayoutParams @params)
        {
            if (child is EditText e && EditText == null) { EditText = e; if (_hint != null && e.Hint == null) { e.Hint = _hint; } }
            base.AddView(child, index, @params);
        }
        public string Hint { get => _hint ?? EditText?.Hint; set { _hint = value; if (EditText != null) EditText.Hint = value; } }
        public bool HintAnimationEnabled { get; set; } = true;
        public bool ErrorEnabled { get; set; }
        public string Error { get => _error; set { _error = value; if (value != null) ErrorEnabled = true; } }
        public virtual Java.Lang.ICharSequence ErrorFormatted { get => _error == null ? null : new Java.Lang.String(_error); set => Error = value?.ToString(); }
    }
}

namespace Android.Support.Constraints
{
    public class ConstraintLayout : ViewGroup
    {
        public new class LayoutParams : MarginLayoutParams
        {
            public float VerticalBias = 0.5f; public string DimensionRatio;
            public int LeftToLeft = -1, LeftToRight = -1, RightToRight = -1, RightToLeft = -1, TopToTop = -1, TopToBottom = -1, BottomToBottom = -1, BottomToTop = -1;
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs) { }
        }
        public ConstraintLayout(Context context) : base(context) { }
        public ConstraintLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);
        protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams(p);
        protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;
    }
    /// <summary>Constraints recorded per view id and written into the children's layout params by ApplyTo.</summary>
    public class ConstraintSet : Java.Lang.Object
    {
        public const int ParentId = 0, Left = 1, Right = 2, Top = 3, Bottom = 4, Start = 6, End = 7;
        readonly Dictionary<int, List<Action<ConstraintLayout.LayoutParams>>> _c = new Dictionary<int, List<Action<ConstraintLayout.LayoutParams>>>();
        void Add(int id, Action<ConstraintLayout.LayoutParams> a) { if (!_c.TryGetValue(id, out var l)) _c[id] = l = new List<Action<ConstraintLayout.LayoutParams>>(); l.Add(a); }
        /// <summary>
        /// Nothing is copied from the layout, unlike the library, which reads every child's current
        /// constraints; ApplyTo therefore writes only the constraints added to this set.
        /// </summary>
        public void Clone(ConstraintLayout layout) { }
        public void Connect(int startId, int startSide, int endId, int endSide) => Connect(startId, startSide, endId, endSide, 0);
        public void Connect(int startId, int startSide, int endId, int endSide, int margin) => Add(startId, lp =>
        {
            switch (startSide)
            {
                // Start and End fold into the left/right fields here, while the library keeps
                // separate start and end constraints that follow layout direction.
                case Left: case Start: if (endSide == Left || endSide == Start) lp.LeftToLeft = endId; else lp.LeftToRight = endId; lp.LeftMargin = margin; break;
                case Right: case End: if (endSide == Right || endSide == End) lp.RightToRight = endId; else lp.RightToLeft = endId; lp.RightMargin = margin; break;
                case Top: if (endSide == Top) lp.TopToTop = endId; else lp.TopToBottom = endId; lp.TopMargin = margin; break;
                case Bottom: if (endSide == Bottom) lp.BottomToBottom = endId; else lp.BottomToTop = endId; lp.BottomMargin = margin; break;
            }
        });
        public void SetDimensionRatio(int viewId, string ratio) => Add(viewId, lp => lp.DimensionRatio = ratio);
        public void SetVerticalBias(int viewId, float bias) => Add(viewId, lp => lp.VerticalBias = bias);
        public void CenterHorizontally(int viewId, int toView) { Connect(viewId, Left, toView, Left); Connect(viewId, Right, toView, Right); }
        public void ApplyTo(ConstraintLayout layout)
        {
            for (int i = 0; i < layout.ChildCount; i++)
            {
                var v = layout.GetChildAt(i);
                // Children without recorded constraints, including those with no id, are skipped
                // silently; the library's ApplyTo throws when a ConstraintLayout child has no id.
                if (!_c.TryGetValue(v.Id, out var list)) continue;
                var lp = v.LayoutParameters as ConstraintLayout.LayoutParams ?? new ConstraintLayout.LayoutParams(v.LayoutParameters ?? new ViewGroup.LayoutParams(-2, -2));
                foreach (var a in list) a(lp);
                v.LayoutParameters = lp;
            }
        }
    }
}
