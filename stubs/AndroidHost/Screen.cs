// Stands in for the Android device, written for this project: what the user sees, as text. The current activity, its
// visible views in tree order (id names from the app's Resource.Id, texts, checked/enabled state), the rows each list's
// adapter gave, tabs and menus, then open dialogs, popups and requests for other apps.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace AndroidHost
{
    sealed partial class Device
    {
        static readonly Dictionary<int, string> _ids = new Dictionary<int, string>();

        /// <summary>The id names of the app's Resource.Id class, read by reflection.</summary>
        static void LoadIdNames(Assembly app)
        {
            var res = app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Id") != null);
            foreach (var f in res?.GetNestedType("Id").GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral) ?? Enumerable.Empty<FieldInfo>())
                _ids[(int)f.GetRawConstantValue()] = f.Name;
        }

        internal static string IdName(int id)
        {
            if (id == -1 || id == 0) return null;
            if (_ids.TryGetValue(id, out var n)) return n;
            if (ResourceIdManager.GetKind(id) != "id") return null;
            n = ResourceIdManager.GetName(id);
            return n == null || n.Contains(':') || n.StartsWith("generated_") ? null : n;
        }

        /// <summary>Private-use glyphs (icon fonts) are shown as &lt;f0xx&gt;.</summary>
        internal static string Clean(string s) => s == null ? null : new string(s.SelectMany(c => c >= '\ue000' && c <= '\uf8ff' ? $"<{(int)c:x4}>" : c == '\n' ? "⏎" : c.ToString()).ToArray());

        /// <summary>Views drawn on the screen: visible, and drawers only while open; none inside a height set to 0.</summary>
        internal static IEnumerable<View> Children(View v)
        {
            if (!(v is ViewGroup g) || v is AdapterView || v.LayoutParameters is { Height: 0 } lp && !(lp is LinearLayout.LayoutParams { Weight: > 0 })) yield break;
            var dl = v as Android.Support.V4.Widget.DrawerLayout;
            for (int i = 0; i < g.ChildCount; i++)
            {
                var c = g.GetChildAt(i);
                if (c == null || c.Visibility != ViewStates.Visible) continue;
                if (dl != null && dl.Drawers.Contains(c) && !dl.IsDrawerOpen(c)) continue;
                yield return c;
            }
        }

        internal static IEnumerable<View> Tree(View v) => new[] { v }.Concat(Children(v).SelectMany(Tree));

        sealed class Printer
        {
            readonly StringBuilder _sb = new StringBuilder();
            public Printer(Device d) { }

            public string Print()
            {
                var a = ActivityHost.Current;
                if (a == null) _sb.AppendLine("== (no activity: the app has left the screen)");
                else
                {
                    var under = ActivityHost.Activities.Where(x => x != a && !x.IsFinishing).Select(x => x.GetType().Name).ToList();
                    _sb.AppendLine("== " + a.GetType().Name + (under.Count > 0 ? "  (over " + string.Join(", ", under) + ")" : ""));
                    var decor = a.Window.DecorView;
                    foreach (var c in Children(decor)) Node(c, 1);
                    var bar = (a as Android.Support.V7.App.AppCompatActivity)?.SupportActionBar;
                    if (a.OptionsMenu != null && bar == null) _sb.AppendLine("  options menu: " + Items(a.OptionsMenu));
                }
                foreach (var d in ActivityHost.Dialogs.Where(d => d.IsShowing)) Dialog(d);
                foreach (var p in ActivityHost.Popups) Popup(p);
                foreach (var r in ActivityHost.ExternalRequests)
                {
                    _sb.AppendLine("-- request for another app: " + r.Intent.Action + (r.Intent.Type != null ? " " + r.Intent.Type : "")
                        + (r.Intent.Data != null ? " " + (ContentResolver.GetFilePath(r.Intent.Data) ?? r.Intent.Data.ToString()) : "") + (r.ForResult ? " (answer: dialog <file> | dialog cancel)" : ""));
                    // The text handed over (e.g. an e-mail's body), a line each.
                    foreach (var t in r.Intent.GetStringExtra(Intent.ExtraText)?.TrimEnd().Split('\n') ?? new string[0]) _sb.AppendLine("   " + Clean(t.TrimEnd('\r')));
                }
                return _sb.ToString();
            }

            void Dialog(Dialog d)
            {
                var ad = d as AlertDialog;
                _sb.Append("-- dialog");
                if (!string.IsNullOrEmpty(d.Title)) _sb.Append(" \"" + Clean(d.Title) + "\"");
                if (!string.IsNullOrEmpty(ad?.Message)) _sb.Append(": " + Clean(ad.Message));
                _sb.AppendLine();
                for (int i = 0; i < (ad?.Items.Count ?? 0); i++) _sb.AppendLine($"   {i}) {Clean(ad.Items[i])}");
                foreach (var c in Children(d.Window.DecorView)) Node(c, 2);
                if (ad?.Buttons.Count > 0) _sb.AppendLine("   " + string.Join(" ", ad.Buttons.OrderBy(b => (int)b.Key).Select(b => "[" + b.Value + "]")));
            }

            void Popup(object p)
            {
                switch (p)
                {
                    case ListPopupWindow l:
                        _sb.AppendLine("-- popup list" + (l.AnchorView != null && IdName(l.AnchorView.Id) != null ? " of " + IdName(l.AnchorView.Id) : ""));
                        if (l.ListView != null) Rows(l.ListView, 2);
                        break;
                    case PopupWindow w:
                        _sb.AppendLine("-- popup");
                        if (w.ContentView != null && w.ContentView.Visibility == ViewStates.Visible) Node(w.ContentView, 2);
                        break;
                    case IMenu m:
                        _sb.AppendLine("-- menu: " + Items(m));
                        break;
                    default:
                        _sb.AppendLine("-- " + p.GetType().Name);
                        break;
                }
            }

            static string Items(IMenu m)
            {
                var list = new List<string>();
                for (int i = 0; i < m.Size(); i++)
                {
                    var it = m.GetItem(i);
                    if (!it.IsVisible) continue;
                    var s = (IdName(it.ItemId) ?? "") + (it.TitleFormatted == null ? "" : " \"" + Clean(it.TitleFormatted.ToString()) + "\"");
                    if (it.IsCheckable || it.IsChecked) s += it.IsChecked ? " [x]" : " [ ]";
                    if (!it.IsEnabled) s += " [disabled]";
                    if (it is MenuItemImpl mi && mi.IsActionViewExpanded) s += " [open" + (Tree(mi.ActionView).OfType<Android.Support.V7.Widget.SearchView>().FirstOrDefault() is { } q ? " \"" + q.Query + "\"" : "") + "]";
                    if (it.HasSubMenu) s += " {" + Items(it.SubMenu) + "}";
                    list.Add(s.Trim());
                }
                return list.Count == 0 ? "(empty)" : string.Join(", ", list);
            }

            void Node(View v, int depth)
            {
                var line = Describe(v);
                if (line != null) { _sb.Append(' ', depth * 2).AppendLine(line); depth++; }
                if (v is AdapterView av) { if (!(av is AbsSpinner)) Rows(av, depth); return; }
                foreach (var c in Children(v)) Node(c, depth);
            }

            static string Describe(View v)
            {
                var id = IdName(v.Id);
                var sb = new StringBuilder(v.GetType().Name);
                if (id != null) sb.Append(' ').Append(id);
                bool show = id != null;
                switch (v)
                {
                    case Toolbar t:
                        show = true;
                        if (t.Title != null) sb.Append(" \"" + Clean(t.Title) + "\"");
                        if (t.Subtitle != null) sb.Append(" / \"" + Clean(t.Subtitle) + "\"");
                        if (t.NavigationIcon != null) sb.Append(" [nav]");
                        if (t.Menu.Size() > 0) sb.Append(" menu: " + Items(t.Menu));
                        break;
                    case EditText e:
                        show = true;
                        int it = (int)e.InputType, cls = it & 0xf, vr = it & 0xff0;
                        sb.Append(" \"" + (cls == 1 && (vr == 0x80 || vr == 0xe0) || cls == 2 && vr == 0x10 ? new string('•', e.Text.Length) : Clean(e.Text)) + "\"");
                        if (e.Text.Length == 0 && !string.IsNullOrEmpty(e.Hint)) sb.Append(" (hint: " + Clean(e.Hint) + ")");
                        break;
                    case TextView tv:
                        if (!string.IsNullOrEmpty(tv.Text)) { show = true; sb.Append(" \"" + Clean(tv.Text) + "\""); }
                        // An icon glyph alone (e.g. a status light) is told apart by its colour.
                        if (tv.Text?.Length == 1 && tv.Text[0] >= '\ue000' && tv.Text[0] <= '\uf8ff') sb.Append($" (color #{tv.CurrentTextColor:X8})");
                        break;
                    case AbsSpinner s:
                        show = true;
                        sb.Append(" \"" + RowText(s.SelectedView) + $"\" ({s.Count} items)");
                        break;
                    case AdapterView a:
                        show = true;
                        sb.Append($" ({a.Count} rows)");
                        break;
                    case Android.Support.Design.Widget.TabLayout tl:
                        show = true;
                        sb.Append(" tabs: " + string.Join(" ", tl.Tabs.Select((x, i) => i == tl.SelectedTabPosition ? "[*" + Clean(x.Text) + "*]" : "[" + Clean(x.Text) + "]")));
                        break;
                    case Android.Support.Design.Widget.BottomNavigationView bn:
                        show = true;
                        sb.Append(" menu: " + Items(bn.Menu));
                        break;
                    case DatePicker dp:
                        show = true; sb.Append($" \"{dp.Year:D4}-{dp.Month + 1:D2}-{dp.DayOfMonth:D2}\""); break;
                    case TimePicker tp:
                        show = true; sb.Append($" \"{tp.Hour:D2}:{tp.Minute:D2}\""); break;
                    case Android.Support.V7.Widget.SearchView sv:
                        show = true; sb.Append(" \"" + sv.Query + "\""); break;
                    case Android.Webkit.WebView w:
                        show = true;
                        var html = System.Text.RegularExpressions.Regex.Replace(w.LoadedData ?? w.Url ?? "", "<[^>]*>", " ");
                        html = System.Text.RegularExpressions.Regex.Replace(html, @"\s+", " ").Trim();
                        sb.Append(" \"" + (html.Length > 120 ? html.Substring(0, 120) + "…" : html) + "\"");
                        break;
                }
                if (v is ICheckable ch) { show = true; sb.Append(ch.Checked ? " [x]" : " [ ]"); }
                if (!v.Enabled && show) sb.Append(" [disabled]");
                if (v is TextView etv && etv.Error != null) sb.Append(" error: \"" + Clean(etv.Error) + "\"");
                if (v is EditText && v.Parent is Android.Support.Design.Widget.TextInputLayout til && !string.IsNullOrEmpty(til.Error)) sb.Append(" error: \"" + Clean(til.Error) + "\"");
                if (!show && v.HasOnClickListeners) show = true;
                return show ? sb.ToString() : null;
            }

            void Rows(AdapterView list, int depth)
            {
                for (int i = 0; i < list.ChildCount; i++)
                {
                    var row = list.GetChildAt(i);
                    if (row.Visibility != ViewStates.Visible) continue;
                    var pos = list.FirstVisiblePosition + i;
                    var check = list is AbsListView l && l.ChoiceMode != ChoiceMode.None && l.IsItemChecked(pos) ? " [x]" : "";
                    _sb.Append(' ', depth * 2).AppendLine($"[{pos}] {RowText(row)}{check}");
                }
                var more = list.Count - list.FirstVisiblePosition - list.ChildCount;
                if (list.FirstVisiblePosition > 0 || more > 0) _sb.Append(' ', depth * 2).AppendLine($"(rows {list.FirstVisiblePosition}-{list.FirstVisiblePosition + list.ChildCount - 1} of {list.Count})");
            }

            /// <summary>A row as one line: the texts and check marks of its visible views.</summary>
            static string RowText(View row)
            {
                if (row == null) return "";
                var parts = new List<string>();
                foreach (var v in Tree(row))
                {
                    var id = v != row && v.HasOnClickListeners ? IdName(v.Id) : null;
                    if (v is TextView t && !string.IsNullOrEmpty(t.Text)) parts.Add((id == null ? "" : id + " ") + (id == null ? Clean(t.Text) : "\"" + Clean(t.Text) + "\"") + (v is ICheckable c ? (c.Checked ? " [x]" : " [ ]") : ""));
                    else if (id != null) parts.Add(id);
                    else if (v is ICheckable c2) parts.Add(c2.Checked ? "[x]" : "[ ]");
                    else if (v is AbsSpinner s) parts.Add(RowText(s.SelectedView));
                }
                return parts.Count == 0 ? "(no text)" : string.Join(" | ", parts);
            }
        }
    }
}
