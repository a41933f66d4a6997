// Stands in for the Android device, written for this project: one input line becomes what a finger or keyboard gives
// the app: a tap or long press on a view (found by its id name or visible text), typed text, a list row, a menu item, an
// answer to a dialog or popup. Runs on the UI thread; returns a note for the screen when the input finds nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace AndroidHost
{
    sealed partial class Device
    {
        string Dispatch(string cmd, string arg)
        {
            switch (cmd)
            {
                case "tap": return Touch(arg, false);
                case "long": return Touch(arg, true);
                case "type": return TypeInto(arg);
                case "row": return Row(arg);
                case "menu": return Menu(arg);
                case "dialog": return Answer(arg);
                default: return "! unknown input \"" + cmd + "\"; " + Help;
            }
        }

        /// <summary>Where a finger can touch now: an open popup and the top dialog, else the current activity.</summary>
        static List<View> Roots()
        {
            var roots = new List<View>();
            foreach (var p in ActivityHost.Popups.AsEnumerable().Reverse())
                if (p is ListPopupWindow l && l.ListView != null) roots.Add(l.ListView);
                else if (p is PopupWindow w && w.ContentView != null) roots.Add(w.ContentView);
            var d = ActivityHost.Dialogs.LastOrDefault(x => x.IsShowing);
            if (d != null) roots.Add(d.Window.DecorView);
            else if (ActivityHost.Current != null) roots.Add(ActivityHost.Current.Window.DecorView);
            return roots;
        }

        /// <summary>Every view on the screen below a root, list rows included.</summary>
        static IEnumerable<View> All(View v) =>
            new[] { v }.Concat((v is AdapterView && !(v is AbsSpinner) ? Enumerable.Range(0, ((ViewGroup)v).ChildCount).Select(((ViewGroup)v).GetChildAt) : Children(v))
                .Where(c => c != null && c.Visibility == ViewStates.Visible).SelectMany(All));

        static string TextOf(View v) => v is TextView t ? t.Text : null;

        static View Find(string key, Func<View, bool> filter = null)
        {
            var views = Roots().SelectMany(All).Where(v => filter == null || filter(v)).ToList();
            return views.FirstOrDefault(v => IdName(v.Id) == key)
                ?? views.FirstOrDefault(v => TextOf(v) == key || Clean(TextOf(v)) == key)
                ?? views.FirstOrDefault(v => string.Equals(TextOf(v), key, StringComparison.OrdinalIgnoreCase))
                ?? views.FirstOrDefault(v => v is TextView t && t.Text.Length == 0 && string.Equals(t.Hint, key, StringComparison.OrdinalIgnoreCase))
                ?? views.FirstOrDefault(v => v.ContentDescription == key)
                ?? views.FirstOrDefault(v => v.Id <= 0 && v.GetType().Name == key)
                // A filled form field by its label (a required one's label ends in " *").
                ?? views.FirstOrDefault(v => v is EditText t && string.Equals(t.Hint?.TrimEnd(' ', '*'), key, StringComparison.OrdinalIgnoreCase));
        }

        string Touch(string key, bool longPress)
        {
            // "<key> @icon": the finger lands on the first icon a field draws in its right padding (a lookup's drop-down
            // icon); the field is laid across the screen, as the form lays out its fields.
            if (key.EndsWith(" @icon") && Find(key.Substring(0, key.Length - 6)) is View field)
            {
                field.Measure(0, 0);
                field.Layout(0, 0, field.Resources.DisplayMetrics.WidthPixels, field.MeasuredHeight);
                field.Tap((field.Width - field.PaddingRight + 2f) / field.Width);
                return null;
            }
            var v = Find(key);
            if (v == null)
            {
                var tab = Roots().SelectMany(All).OfType<Android.Support.Design.Widget.TabLayout>().SelectMany(t => t.Tabs).FirstOrDefault(t => string.Equals(t.Text, key, StringComparison.OrdinalIgnoreCase));
                if (tab != null) { tab.Select(); return null; }
                var item = MenuItem(key);
                if (item != null) { item.Invoke(); return null; }
                return $"! nothing named \"{key}\" on the screen";
            }
            return Press(v, longPress);
        }

        /// <summary>The touch goes to the view under the finger, then up to whoever handles it; a row that takes no touch
        /// itself goes to its list.</summary>
        static string Press(View v, bool longPress)
        {
            for (var x = v; x != null; x = x.Parent as View)
            {
                if (longPress ? x.PerformLongClick() : x.Tap()) return null;
                if (x.Parent is AdapterView list && !(list is AbsSpinner))
                {
                    var pos = list.GetPositionForView(x);
                    if (longPress) list.PerformItemLongClick(x, pos, list.GetItemIdAtPosition(pos));
                    else list.PerformItemClick(x, pos, list.GetItemIdAtPosition(pos));
                    return null;
                }
            }
            return null;
        }

        string TypeInto(string arg)
        {
            var sp = arg.IndexOf(' ');
            var key = sp < 0 ? arg : arg.Substring(0, sp);
            var text = sp < 0 ? "" : arg.Substring(sp + 1);
            var v = Find(key, x => x is EditText || x is Android.Support.V7.Widget.SearchView || x is DatePicker || x is TimePicker);
            if (v == null && MenuItem(key) is MenuItemImpl item && item.ActionView != null)
            {
                if (!item.IsActionViewExpanded) item.Invoke();
                v = All(item.ActionView).FirstOrDefault(x => x is EditText || x is Android.Support.V7.Widget.SearchView);
            }
            switch (v)
            {
                case EditText e: if (!e.Enabled) return $"! {key} is disabled"; e.TypeText(text); return null;
                case Android.Support.V7.Widget.SearchView s7: s7.SetQuery(text, false); return null;
                case DatePicker dp:
                    if (!DateTime.TryParseExact(text, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var d)) return "! a date is typed as yyyy-MM-dd";
                    dp.UpdateDate(d.Year, d.Month - 1, d.Day); return null;
                case TimePicker tp:
                    if (!DateTime.TryParseExact(text, "HH:mm", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var t)) return "! a time is typed as HH:mm";
                    tp.Hour = t.Hour; tp.Minute = t.Minute; return null;
                default: return $"! no text field \"{key}\" on the screen";
            }
        }

        /// <summary>row &lt;list-id&gt; &lt;N&gt; [&lt;id&gt;]: taps row N of the list (or the view with that id inside it).</summary>
        string Row(string arg)
        {
            var parts = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2 || !int.TryParse(parts[1], out var n)) return "! row <list-id> <N> [<id in the row>]";
            if (!(Find(parts[0], x => x is AdapterView) is AdapterView list)) return $"! no list \"{parts[0]}\" on the screen";
            if (n < 0 || n >= list.Count) return $"! {parts[0]} has {list.Count} rows";
            if (list is AbsSpinner s) { s.SetSelection(n); return null; }
            if (list is AbsListView l) l.ScrollToRow(n);
            var row = list.GetChildAt(n - list.FirstVisiblePosition);
            if (parts.Length < 3)
            {
                // The finger lands on the row's centre: on the one view a row wraps, down to the innermost.
                var under = row;
                while (under is ViewGroup g && !(under is AdapterView) && Children(g).Count() == 1) under = Children(g).First();
                if (under == null) list.PerformItemClick(n); else Press(under, false);
                return null;
            }
            var v = row == null ? null : All(row).FirstOrDefault(x => IdName(x.Id) == parts[2]);
            if (v == null) return $"! no {parts[2]} in row {n}";
            for (var x = v; x != row; x = x.Parent as View) if (x.Tap()) return null;
            return null;
        }

        /// <summary>The menus showing: popup menus, then the toolbars' and bottom bars' menus, then the options menu.</summary>
        static IEnumerable<IMenu> Menus()
        {
            foreach (var p in ActivityHost.Popups.AsEnumerable().Reverse()) if (p is IMenu m) yield return m;
            var views = Roots().SelectMany(All).ToList();
            foreach (var t in views.OfType<Toolbar>()) yield return t.Menu;
            foreach (var b in views.OfType<Android.Support.Design.Widget.BottomNavigationView>()) yield return b.Menu;
            if (ActivityHost.Current?.OptionsMenu is IMenu o) yield return o;
        }

        static MenuItemImpl MenuItem(string key)
        {
            IEnumerable<IMenuItem> Flat(IMenu m) => Enumerable.Range(0, m.Size()).Select(m.GetItem).Where(i => i.IsVisible).SelectMany(i => i.HasSubMenu ? new[] { i }.Concat(Flat(i.SubMenu)) : new[] { i });
            var items = Menus().SelectMany(Flat).ToList();
            return (items.FirstOrDefault(i => IdName(i.ItemId) == key) ?? items.FirstOrDefault(i => string.Equals(i.TitleFormatted?.ToString(), key, StringComparison.OrdinalIgnoreCase))) as MenuItemImpl;
        }

        string Menu(string key)
        {
            var a = ActivityHost.Current;
            if (key == "home" || key == "up")
            {
                var bar = a == null ? null : All(a.Window.DecorView).OfType<Toolbar>().FirstOrDefault(t => t.NavigationIcon != null);
                if (bar != null && bar.PerformNavigationClick()) return null;
                return a != null && a.PerformHomeSelected() ? null : "! nothing took the home button";
            }
            if (key.StartsWith("home ") || key.StartsWith("up "))
            {
                // The navigation button of the toolbar with that title (a panel's own bar below the activity's).
                var title = key.Substring(key.IndexOf(' ') + 1);
                var own = a == null ? null : All(a.Window.DecorView).OfType<Toolbar>().FirstOrDefault(t => t.NavigationIcon != null && t.Title == title);
                return own != null && own.PerformNavigationClick() ? null : $"! no toolbar \"{title}\" with a working navigation button";
            }
            var item = MenuItem(key);
            if (item == null) return $"! no menu item \"{key}\" showing";
            if (!item.IsEnabled) return $"! {key} is disabled";
            item.Invoke();
            return null;
        }

        string Answer(string key)
        {
            var popup = ActivityHost.Popups.LastOrDefault();
            if (popup is ListPopupWindow l && l.ListView != null)
            {
                var rows = Enumerable.Range(0, l.ListView.ChildCount).Select(i => l.ListView.GetChildAt(i)).ToList();
                var i = rows.FindIndex(r => All(r).Any(x => string.Equals(TextOf(x), key, StringComparison.OrdinalIgnoreCase)));
                if (i < 0 && !int.TryParse(key, out i)) return $"! no row \"{key}\" in the popup";
                l.PerformItemClick(l.ListView.FirstVisiblePosition + i);
                return null;
            }
            if (popup is IMenu m)
            {
                var item = MenuItem(key);
                if (item == null) return $"! no item \"{key}\" in the menu";
                item.Invoke(); return null;
            }
            if (popup is PopupWindow) return Touch(key, false);
            var d = ActivityHost.Dialogs.LastOrDefault(x => x.IsShowing);
            if (d is AlertDialog ad)
            {
                var b = ad.Buttons.Where(x => string.Equals(x.Value, key, StringComparison.OrdinalIgnoreCase)).Select(x => (DialogButtonType?)x.Key).FirstOrDefault();
                if (b != null) { ad.PerformButton(b.Value); return null; }
                var items = ad.Items.ToList();
                var i = items.FindIndex(x => string.Equals(x, key, StringComparison.OrdinalIgnoreCase));
                if (i >= 0 || (int.TryParse(key, out i) && i >= 0 && i < items.Count)) { ad.PerformItem(i); return null; }
            }
            if (d != null) return Touch(key, false);
            var req = ActivityHost.ExternalRequests.LastOrDefault();
            if (req == null) return "! no dialog is open";
            if (string.Equals(key, "cancel", StringComparison.OrdinalIgnoreCase)) { ActivityHost.Answer(req, Result.Canceled); return null; }
            // The other app (file picker, camera) gives back the file the user names.
            if (!System.IO.File.Exists(key)) return $"! no file {key}";
            if (req.Intent.Extras?.GetParcelable(Android.Provider.MediaStore.ExtraOutput) is Android.Net.Uri output)
            {
                System.IO.File.Copy(key, ContentResolver.GetFilePath(output), true);
                ActivityHost.Answer(req, Result.Ok);
            }
            else ActivityHost.Answer(req, Result.Ok, new Intent((string)null).SetData(ContentResolver.Register(System.IO.Path.GetFullPath(key))));
            return null;
        }
    }
}
