// Stand-in for the Android platform, written for this project: Android.Views input events, menus (MenuInflater reads
// the app's menu XML), Window/WindowManager/Display, and Android.Views.InputMethods (the soft keyboard is a flag).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Java.Lang;

namespace Android.Views
{
    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, Mask = 255 }
    public sealed class MotionEvent : Java.Lang.Object
    {
        float _x, _y;
        /// <summary>
        /// The metaState argument is dropped here, while Android stores it on the event. A copy
        /// made by the one-argument Obtain therefore also carries no meta state.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) =>
            new MotionEvent { DownTime = downTime, EventTime = eventTime, Action = action, _x = x, _y = y, RawX = x, RawY = y };
        public static MotionEvent Obtain(MotionEvent o) => Obtain(o.DownTime, o.EventTime, o.Action, o._x, o._y, 0);
        public MotionEventActions Action { get; set; }
        public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;
        public int ActionIndex => 0;
        public long DownTime { get; private set; }
        public long EventTime { get; private set; }
        public float RawX { get; private set; }
        public float RawY { get; private set; }
        public float GetX() => _x; public float GetY() => _y;
    }

    public sealed class VelocityTracker : Java.Lang.Object
    {
        public static VelocityTracker Obtain() => new VelocityTracker();
        /// <summary>
        /// Empty body: unlike Android's tracker, this one records no movement at all.
        /// </summary>
        public void AddMovement(MotionEvent e) { }
    }

    public enum KeyEventActions { Down = 0 }
    [Flags] public enum MetaKeyStates { ShiftOn = 1 }
    public enum Keycode
    {
    }
    public class KeyEvent : Java.Lang.Object
    {
        public KeyEventActions Action { get; }
        public MetaKeyStates MetaState { get; set; }
        public bool IsShiftPressed => (MetaState & MetaKeyStates.ShiftOn) != 0;
    }

    public enum ShowAsAction { Never = 0, IfRoom = 1, Always = 2, WithText = 4, CollapseActionView = 8 }
    [Flags] public enum MenuPerformFlags { }

    public interface IMenu : IJavaObject
    {
        IMenuItem Add(string title);
        IMenuItem Add(ICharSequence title);
        IMenuItem Add(int titleRes);
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem Add(int groupId, int itemId, int order, ICharSequence title);
        IMenuItem Add(int groupId, int itemId, int order, int titleRes);
        ISubMenu AddSubMenu(string title);
        ISubMenu AddSubMenu(int groupId, int itemId, int order, string title);
        IMenuItem FindItem(int id);
        IMenuItem GetItem(int index);
        int Size();
        bool HasVisibleItems { get; }
        void Clear();
        void Close();
        void RemoveItem(int id);
        void RemoveGroup(int groupId);
        void SetGroupVisible(int group, bool visible);
        void SetGroupEnabled(int group, bool enabled);
        void SetGroupCheckable(int group, bool checkable, bool exclusive);
        bool PerformIdentifierAction(int id, MenuPerformFlags flags);
    }
    public interface ISubMenu : IMenu { IMenuItem Item { get; } }
    public interface IContextMenu : IMenu { IContextMenu SetHeaderTitle(string title); }
    public interface IContextMenuContextMenuInfo : IJavaObject { }
    public interface IMenuItemOnMenuItemClickListener : IJavaObject { bool OnMenuItemClick(IMenuItem item); }
    public interface IMenuItemOnActionExpandListener : IJavaObject { bool OnMenuItemActionExpand(IMenuItem item); bool OnMenuItemActionCollapse(IMenuItem item); }

    public interface IMenuItem : IJavaObject
    {
        int ItemId { get; }
        int GroupId { get; }
        int Order { get; }
        ICharSequence TitleFormatted { get; }
        ICharSequence TitleCondensedFormatted { get; }
        IMenuItem SetTitle(string title);
        IMenuItem SetTitle(ICharSequence title);
        IMenuItem SetTitle(int titleRes);
        bool IsVisible { get; }
        IMenuItem SetVisible(bool visible);
        bool IsEnabled { get; }
        IMenuItem SetEnabled(bool enabled);
        bool IsChecked { get; }
        IMenuItem SetChecked(bool isChecked);
        bool IsCheckable { get; }
        IMenuItem SetCheckable(bool checkable);
        Drawable Icon { get; }
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetIcon(Drawable icon);
        View ActionView { get; }
        IMenuItem SetActionView(View view);
        IMenuItem SetActionView(int resId);
        void SetShowAsAction(ShowAsAction actionEnum);
        IMenuItem SetShowAsActionFlags(ShowAsAction actionEnum);
        bool HasSubMenu { get; }
        ISubMenu SubMenu { get; }
        bool ExpandActionView();
        bool CollapseActionView();
        bool IsActionViewExpanded { get; }
        IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener listener);
        IMenuItem SetOnActionExpandListener(IMenuItemOnActionExpandListener listener);
        Intent Intent { get; }
        IMenuItem SetIntent(Intent intent);
        IContextMenuContextMenuInfo MenuInfo { get; }
    }

    /// <summary>A menu: ordered items; PerformIdentifierAction runs an item's click listener, else the owner's dispatch.</summary>
    public class MenuImpl : Java.Lang.Object, ISubMenu, IContextMenu
    {
        internal readonly List<MenuItemImpl> Items = new List<MenuItemImpl>();
        internal readonly Context Context;
        /// <summary>Called for a chosen item that no click listener took (activity options menu, toolbar, popup).</summary>
        public Func<IMenuItem, bool> Dispatch { get; set; }
        public MenuImpl(Context context, Func<IMenuItem, bool> dispatch = null) { Context = context; Dispatch = dispatch; }
        public string HeaderTitle { get; private set; }
        internal MenuItemImpl ParentItem;
        public IMenuItem Item => ParentItem;
        IMenuItem AddItem(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItemImpl(this, groupId, itemId, order, title);
            int i = Items.FindIndex(x => x.Order > order);
            Items.Insert(i < 0 ? Items.Count : i, item);
            MenuChanged();
            return item;
        }
        internal void MenuChanged() { }
        public IReadOnlyList<IMenuItem> VisibleItems => Items.Where(i => i.IsVisible).ToList();
        public IMenuItem Add(string title) => AddItem(0, 0, 0, title);
        public IMenuItem Add(ICharSequence title) => AddItem(0, 0, 0, title?.ToString());
        public IMenuItem Add(int titleRes) => AddItem(0, 0, 0, Context.GetString(titleRes));
        public IMenuItem Add(int groupId, int itemId, int order, string title) => AddItem(groupId, itemId, order, title);
        public IMenuItem Add(int groupId, int itemId, int order, ICharSequence title) => AddItem(groupId, itemId, order, title?.ToString());
        public IMenuItem Add(int groupId, int itemId, int order, int titleRes) => AddItem(groupId, itemId, order, Context.GetString(titleRes));
        public ISubMenu AddSubMenu(string title) => AddSubMenu(0, 0, 0, title);
        public ISubMenu AddSubMenu(int groupId, int itemId, int order, string title)
        {
            var item = (MenuItemImpl)AddItem(groupId, itemId, order, title);
            item.Sub = new MenuImpl(Context, Dispatch) { ParentItem = item };
            return item.Sub;
        }
        public IMenuItem FindItem(int id)
        {
            foreach (var i in Items) { if (i.ItemId == id) return i; var s = i.Sub?.FindItem(id); if (s != null) return s; }
            return null;
        }
        public IMenuItem GetItem(int index) => Items[index];
        public int Size() => Items.Count;
        public bool HasVisibleItems => Items.Any(i => i.IsVisible);
        public void Clear() { Items.Clear(); MenuChanged(); }
        public void Close() => ActivityHost.CloseMenu(this);
        public void RemoveItem(int id) { Items.RemoveAll(i => i.ItemId == id); MenuChanged(); }
        public void RemoveGroup(int groupId) { Items.RemoveAll(i => i.GroupId == groupId); MenuChanged(); }
        public void SetGroupVisible(int group, bool visible) { foreach (var i in Items.Where(x => x.GroupId == group)) i.SetVisible(visible); }
        public void SetGroupEnabled(int group, bool enabled) { foreach (var i in Items.Where(x => x.GroupId == group)) i.SetEnabled(enabled); }
        /// <summary>
        /// The exclusive argument is ignored. In Android it makes the group's checkable items
        /// behave as radio buttons, so checking one unchecks the others.
        /// </summary>
        public void SetGroupCheckable(int group, bool checkable, bool exclusive) { foreach (var i in Items.Where(x => x.GroupId == group)) i.SetCheckable(checkable); }
        /// <summary>
        /// The flags are ignored here, unlike Android, which reads them to decide whether the menu
        /// closes after the action.
        /// </summary>
        public bool PerformIdentifierAction(int id, MenuPerformFlags flags) => FindItem(id) is MenuItemImpl i && i.Invoke();
        public ISubMenu SetHeaderTitle(string title) { HeaderTitle = title; return this; }
        IContextMenu IContextMenu.SetHeaderTitle(string title) { HeaderTitle = title; return this; }
        public ISubMenu SetIcon(int iconRes) => this;
    }

    public class MenuItemImpl : Java.Lang.Object, IMenuItem
    {
        readonly MenuImpl _menu;
        string _title; bool _visible = true, _enabled = true, _checked, _checkable, _expanded;
        IMenuItemOnMenuItemClickListener _click; IMenuItemOnActionExpandListener _expand;
        internal MenuImpl Sub;
        internal MenuItemImpl(MenuImpl menu, int groupId, int itemId, int order, string title) { _menu = menu; GroupId = groupId; ItemId = itemId; Order = order; _title = title; }
        public int ItemId { get; }
        public int GroupId { get; }
        public int Order { get; }
        public string Title => _title;
        public ICharSequence TitleFormatted => _title == null ? null : new Java.Lang.String(_title);
        public ICharSequence TitleCondensedFormatted => TitleFormatted;
        public IMenuItem SetTitle(string title) { _title = title; return this; }
        public IMenuItem SetTitle(ICharSequence title) { _title = title?.ToString(); return this; }
        public IMenuItem SetTitle(int titleRes) { _title = _menu.Context.GetString(titleRes); return this; }
        public bool IsVisible => _visible;
        public IMenuItem SetVisible(bool visible) { _visible = visible; return this; }
        public bool IsEnabled => _enabled;
        public IMenuItem SetEnabled(bool enabled) { _enabled = enabled; return this; }
        public bool IsChecked => _checked;
        public IMenuItem SetChecked(bool isChecked) { _checked = isChecked; return this; }
        public bool IsCheckable => _checkable;
        public IMenuItem SetCheckable(bool checkable) { _checkable = checkable; return this; }
        public Drawable Icon { get; private set; }
        public IMenuItem SetIcon(int iconRes) { Icon = iconRes == 0 ? null : _menu.Context.Resources.GetDrawable(iconRes); return this; }
        public IMenuItem SetIcon(Drawable icon) { Icon = icon; return this; }
        public View ActionView { get; private set; }
        public IMenuItem SetActionView(View view) { ActionView = view; return this; }
        public IMenuItem SetActionView(int resId) { ActionView = LayoutInflater.From(_menu.Context).Inflate(resId, null); return this; }
        public ShowAsAction ShowAsAction { get; private set; }
        public void SetShowAsAction(ShowAsAction actionEnum) => ShowAsAction = actionEnum;
        public IMenuItem SetShowAsActionFlags(ShowAsAction actionEnum) { ShowAsAction = actionEnum; return this; }
        public bool HasSubMenu => Sub != null;
        public ISubMenu SubMenu => Sub;
        /// <summary>
        /// Android expands only when the item's show-as-action flags include CollapseActionView.
        /// This stub needs only an action view and ignores those flags.
        /// </summary>
        public bool ExpandActionView() { if (_expanded || ActionView == null) return false; if (_expand != null && !_expand.OnMenuItemActionExpand(this)) return false; _expanded = true; return true; }
        public bool CollapseActionView() { if (!_expanded) return false; if (_expand != null && !_expand.OnMenuItemActionCollapse(this)) return false; _expanded = false; return true; }
        public bool IsActionViewExpanded => _expanded;
        public IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener listener) { _click = listener; return this; }
        public IMenuItem SetOnActionExpandListener(IMenuItemOnActionExpandListener listener) { _expand = listener; return this; }
        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;
        public class MenuItemClickEventArgs : EventArgs { public MenuItemClickEventArgs(IMenuItem i) { Item = i; } public IMenuItem Item { get; } public bool Handled { get; set; } = true; }
        public Intent Intent { get; private set; }
        public IMenuItem SetIntent(Intent intent) { Intent = intent; return this; }
        public IContextMenuContextMenuInfo MenuInfo { get; internal set; }
        /// <summary>Chooses the item as a tap would: its listener, then the menu owner's dispatch (an action view expands).</summary>
        public bool Invoke()
        {
            if (!_enabled || !_visible) return false;
            // Unlike Android, which leaves the checked state of a checkable item to the app's own
            // click handling, this stub flips it on every invoke, before any listener sees the
            // item.
            if (_checkable) _checked = !_checked;
            if (_click != null && _click.OnMenuItemClick(this)) return true;
            if (MenuItemClick != null) { var a = new MenuItemClickEventArgs(this); MenuItemClick(this, a); if (a.Handled) return true; }
            if (_menu.Dispatch?.Invoke(this) == true) return true;
            if (ActionView != null) return ExpandActionView();
            if (Intent != null) { _menu.Context.StartActivity(Intent); return true; }
            return false;
        }
        public override string ToString() => _title;
    }

    /// <summary>Reads the app's menu XML (Resources/menu) into a menu: items, groups, sub-menus, action views.</summary>
    public class MenuInflater : Java.Lang.Object
    {
        readonly Context _context;
        public MenuInflater(Context context) { _context = context; }
        static readonly XNamespace A = XmlAttributeSet.AndroidNs;
        public void Inflate(int menuRes, IMenu menu)
        {
            var file = Android.Runtime.ResourceIdManager.GetFile(menuRes) ?? throw new Android.Content.Res.Resources.NotFoundException("menu/" + Android.Runtime.ResourceIdManager.GetName(menuRes));
            Fill(XDocument.Load(file).Root, menu, 0);
        }
        void Fill(XElement e, IMenu menu, int group)
        {
            foreach (var c in e.Elements())
            {
                string Attr(string n) => (string)c.Attributes().FirstOrDefault(a => a.Name.LocalName == n && (a.Name.Namespace == A || n == "showAsAction" || n.StartsWith("action")));
                // Only the group's id is read. Android also applies a group's visible, enabled and
                // checkableBehavior attributes to its items, which this stub skips.
                if (c.Name.LocalName == "group") { Fill(c, menu, Android.Runtime.ResourceIdManager.Resolve(Attr("id"))); continue; }
                if (c.Name.LocalName != "item") continue;
                var id = Android.Runtime.ResourceIdManager.Resolve(Attr("id"));
                int.TryParse(Attr("orderInCategory"), out var order);
                var title = XmlAttributeSet.Text(Attr("title"));
                var sub = c.Element("menu");
                IMenuItem item;
                if (sub != null) { var sm = menu.AddSubMenu(group, id, order, title); Fill(sub, sm, 0); item = sm.Item; }
                else item = menu.Add(group, id, order, title);
                if (Attr("visible") == "false") item.SetVisible(false);
                if (Attr("enabled") == "false") item.SetEnabled(false);
                if (Attr("checkable") == "true") item.SetCheckable(true);
                if (Attr("checked") == "true") item.SetChecked(true);
                var icon = Attr("icon"); if (icon != null && icon.StartsWith("@")) { var iid = Android.Runtime.ResourceIdManager.Resolve(icon); if (iid != 0) item.SetIcon(iid); }
                var show = Attr("showAsAction");
                if (show != null) item.SetShowAsAction(show.Split('|').Aggregate(ShowAsAction.Never, (f, s) => f | (s == "always" ? ShowAsAction.Always : s == "ifRoom" ? ShowAsAction.IfRoom : s == "withText" ? ShowAsAction.WithText : s == "collapseActionView" ? ShowAsAction.CollapseActionView : 0)));
                var viewClass = Attr("actionViewClass");
                if (viewClass != null) item.SetActionView(LayoutInflater.CreateViewByName(viewClass, _context, null));
                var layout = Attr("actionLayout");
                if (layout != null) item.SetActionView(Android.Runtime.ResourceIdManager.Resolve(layout));
            }
        }
    }

    [Flags] public enum SoftInput { AdjustResize = 16, AdjustPan = 32 }
    public enum WindowFeatures { NoTitle = 1 }

    public interface IWindowManager : IJavaObject
    {
        Display DefaultDisplay { get; }
    }
    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }
        public SoftInput SoftInputMode;
    }
    sealed class WindowManagerImpl : Java.Lang.Object, IWindowManager
    {
        internal static readonly WindowManagerImpl Instance = new WindowManagerImpl();
        public Display DefaultDisplay { get; } = new Display();
    }
    public class Display : Java.Lang.Object
    {
        static DisplayMetrics M => Android.Content.Res.Resources.App.DisplayMetrics;
        public void GetSize(Point outSize) => outSize.Set(M.WidthPixels, M.HeightPixels);
        public void GetMetrics(DisplayMetrics outMetrics) => outMetrics.SetTo(M);
    }

    /// <summary>An activity's or dialog's window: its decor view is the root the content view goes into.</summary>
    public class Window : Java.Lang.Object
    {
        readonly Context _context;
        internal Window(Context context) { _context = context; DecorView = new Android.Widget.FrameLayout(context) { Id = Android.Resource.Id.Content }; }
        public View DecorView { get; }
        public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();
        public View CurrentFocus => DecorView.FindFocus();
        public IWindowManager WindowManager => WindowManagerImpl.Instance;
        public Color StatusBarColor { get; set; }
        public void SetStatusBarColor(Color color) => StatusBarColor = color;
        public void SetSoftInputMode(SoftInput mode) => Attributes.SoftInputMode = mode;
        public void SetLayout(int width, int height) { Attributes.Width = width; Attributes.Height = height; }
        public View FindViewById(int id) => DecorView.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => DecorView.FindViewById<T>(id);
        internal ViewGroup ContentParent => (ViewGroup)DecorView;
    }
}

namespace Android.Views.InputMethods
{
    [Flags] public enum HideSoftInputFlags { None = 0 }
    [Flags] public enum ShowFlags { Implicit = 1 }

    [Flags]
    public enum ImeAction { Unspecified = 0, None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6, Previous = 7, ImeMaskAction = 255, ImeFlagNoExtractUi = 268435456, ImeFlagNoFullscreen = 33554432 }

    /// <summary>The soft keyboard: shown/hidden state only (the host may print it).</summary>
    public sealed class InputMethodManager : Java.Lang.Object
    {
        internal static readonly InputMethodManager Instance = new InputMethodManager();
        public bool IsKeyboardShown { get; private set; }
        /// <summary>
        /// Unlike Android, the window token and flags are not checked. The call only clears the
        /// flag and returns whether the keyboard had been marked as shown.
        /// </summary>
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) { var was = IsKeyboardShown; IsKeyboardShown = false; return was; }
        /// <summary>
        /// Always sets the flag and reports success, whatever the view. Android returns false when
        /// the view is not the one the input method is serving.
        /// </summary>
        public bool ShowSoftInput(View view, ShowFlags flags) { IsKeyboardShown = true; return true; }
    }
}
