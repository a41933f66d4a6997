/*
 * Presents a DynamicObject as a browsable list of key/value rows that the user can drill into and
 * back out of. The rows are the source's keys, optionally narrowed by a lowercase substring filter
 * and always sorted, so Count, GetView and DrillDown agree on which key sits at a position.
 * DrillDown pushes the current source and title onto two parallel stacks before it shows a nested
 * value, and DrillUp pops them back. Refresh and the three Show methods reset the view to a root
 * scope taken from the resolved service. Setting Filter or Source triggers a redraw posted to the
 * UI thread.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using MvvmCross;
using System;
using System.Collections.Generic;
using System.Linq;
using Syvatec.Core;
using Syvatec.Core.Interfaces;
using Syvatec.Core.ViewModels;
using Syvatec.Droid.Fragments;

namespace Syvatec.Droid.Adapter
{
    class DynamicObjectAdapter : BaseAdapter, INotifyDataSetChanged
    {
        #region Private Properties
        /// <summary>
        /// The object whose keys are listed; null gives zero rows.
        /// </summary>
        private DynamicObject _source;
        private string _filter;
        /// <summary>
        /// Sources and titles visited on the way down. The two stacks are pushed and popped
        /// together, so each title matches the source beside it.
        /// </summary>
        private Stack<DynamicObject> _stack;
        private Stack<string> _title;
        private global::Android.Content.Context _context;
        private FunctionFragment _view;
        private ListView _list;
        private global::Android.Support.Design.Widget.FloatingActionButton _fab;
        private FunctionViewModel _vm;
        private ISyvatecService _syvatecService;
        #endregion

        #region Public Properties
        /// <summary>
        /// Stored lowercased because every match lowercases the key before Contains, which makes
        /// the filter case-insensitive.
        /// </summary>
        public string Filter { get { return _filter; } set { _filter = value.ToLower(); DataSetChanged(); } }
        public DynamicObject Source { get { return _source; } set { _source = value; DataSetChanged(); } }

        /// <summary>
        /// Posts the notify and a view invalidation to the activity's UI thread, so the setters can
        /// run from any thread. If no activity is available, nothing is posted.
        /// </summary>
        private void DataSetChanged()
        {
            try
            {
                (SyvatecActivity.Activity as global::Android.App.Activity)?.RunOnUiThread(() => { NotifyDataSetChanged(); _list?.InvalidateViews(); });
            }
            catch (Exception)
            {
                // ignore
            }
        }

        /// <summary>
        /// Empties the history at once but clears Source through the list's message queue, so the
        /// rows disappear on a later UI pass.
        /// </summary>
        public void Clear()
        {
            _stack.Clear();
            _title.Clear();
            _list.Post(() => Source = null);
        }

        public string Title { get { return _vm.SubTitle; } set { _vm.SubTitle = value; } }

        /// <summary>
        /// Selects the root scope that Refresh loads; by default that is the action scope.
        /// </summary>
        public int DebugNavigationId { get; set; } = Resource.Id.Closeclipart2;
        #endregion

        #region Public Methods

        public DynamicObjectAdapter(global::Android.Content.Context context, ListView list, FunctionViewModel vm, global::Android.Support.Design.Widget.FloatingActionButton fab, FunctionFragment view)
        {
            _syvatecService = Mvx.Resolve<ISyvatecService>();
            _context = context;
            _list = list;
            _fab = fab;
            _vm = vm;
            _view = view;
            _stack = new Stack<DynamicObject>();
            _title = new Stack<string>();
        }

        protected override void Dispose(bool disposing)
        {
            _source = null;
            _view = null;
            _list = null;
            _fab = null;
            _vm = null;
            _context = null;
            _stack.Clear();
            _stack = null;
            _title.Clear();
            _title = null;
            base.Dispose(disposing);
        }

        public override int Count
        {
            get
            {
                try
                {
                    // With a filter, only keys whose lowercase form contains it are counted. For
                    // example, filter "id" over keys UserId, Name and ID counts two.
                    return _source != null ? (string.IsNullOrEmpty(Filter) ? _source.Count : _source.Keys.Where(i => i.ToLower().Contains(Filter)).Count()) : 0;
                }
                catch (Exception)
                {
                    // If counting throws, the current scope is reloaded and no rows are reported
                    // until the next change notice.
                    Refresh();
                    return 0;
                }
            }
        }

        /// <summary>
        /// Rows carry no item objects or ids; callers address rows by position through DrillDown.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return 0;
        }

        public void DrillDown(int position)
        {
            // The history is pushed before the new source is chosen, so DrillUp can return to this
            // level.
            _stack.Push(_source);
            _title.Push(Title);

            // Changes the floating button's icon to show that a level has been entered. DrillUp at
            // the root and Refresh set it back.
            _fab.Post(() => _fab.SetImageDrawable(_view.Activity.GetDrawable(Resource.Drawable.ClipartTranslatereverse1)));

            try
            {
                // Uses the same filter and sort as GetView, so the position maps to the key the
                // user saw in that row.
                var key = string.IsNullOrEmpty(Filter) ? _source.Keys.OrderBy(i => i).ToList()[position] : _source.Keys.Where(i => i.ToLower().Contains(Filter)).OrderBy(i => i).ToList()[position];
                if (_source[key].GetType().IsArray)
                {
                    int index = 0;
                    var obj = new Core.ViewModels.DynamicObject();
                    // An array is wrapped as a new object keyed "[0]", "[1]" and so on, so its
                    // elements can be listed and drilled into like any other keys.
                    foreach (DynamicObject k in _source[key] as DynamicObject[]) obj.Add($"[{index++}]", k, typeof(DynamicObject));
                    Source = obj;
                    obj = null;
                }
                else if (_source[key] is Core.Rest.Objects.jsonProcessView)
                {
                    // A process view is converted to a DynamicObject before it can be listed.
                    Source = Core.Rest.Objects.JsonHelper.ToDynamicObject(_source[key] as Core.Rest.Objects.jsonProcessView);
                }
                else
                {
                    Source = _source[key] as DynamicObject;
                }
                NotifyDataSetChanged();

                // The key becomes the subtitle; the previous subtitle waits on the title stack.
                Title = key;
            }
            catch (Exception)
            {
                // ignore
            }
        }

        /// <summary>
        /// Returns one level up. At the root there is nothing to pop, and only the button icon is
        /// reset.
        /// </summary>
        public void DrillUp()
        {
            if (_stack.Count > 0)
            {
                Source = _stack.Pop();
                Title = _title.Pop();
            }
            else
            {
                _fab.Post(() => _fab.SetImageDrawable(_view.Activity.GetDrawable(Resource.Drawable.ClipartGeneral1)));
            }
            NotifyDataSetChanged();
        }

        public override global::Android.Views.View GetView(int position, global::Android.Views.View convertView, ViewGroup parent)
        {
            if (_source != null)
            {
                // A fresh row is inflated on every call instead of reusing convertView. When
                // Source is null, the given convertView is returned unchanged.
                convertView = ((global::Android.Views.LayoutInflater)_context.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.dynamicobject_line, null);

                TextView n = (TextView)convertView.FindViewById(Resource.Id.textName);
                TextView t = (TextView)convertView.FindViewById(Resource.Id.textType);
                TextView v = (TextView)convertView.FindViewById(Resource.Id.textValue);
                TextAwesome a = (TextAwesome)convertView.FindViewById(Resource.Id.textArrow);

                try
                {
                    var key = string.IsNullOrEmpty(Filter) ? _source.Keys.OrderBy(i => i).ToList()[position] : _source.Keys.Where(i => i.ToLower().Contains(Filter)).OrderBy(i => i).ToList()[position];
                    n.Text = key;
                    // The type DynamicObject reports for the key is preferred, and a generic type
                    // shows its first type argument, so Nullable<int> shows Int32. Without a
                    // reported type, the value's runtime type is used.
                    var type = _source.GetType(key);
                    if (type != null && type.IsGenericType)
                    {
                        type = type.GetGenericArguments()[0];
                    }
                    if (_source[key] != null)
                    {
                        if (type == null)
                        {
                            type = _source[key].GetType();
                        }
                        t.Text = type != null ? type.Name : null;
                        // Nested values show an arrow instead of a value; these are the rows that
                        // DrillDown can open.
                        if (_source[key] is DynamicObject || _source[key] is DynamicObject[] || _source[key] is Core.Rest.Objects.jsonProcessView)
                        {
                            a.Visibility = ViewStates.Visible;
                        }
                        else if (_source[key].GetType().IsArray)
                        {
                            // Other arrays are shown inline, so an int array {1, 2, 3} reads "[ 1,
                            // 2, 3 ]".
                            v.Text = $"[ {string.Join(", ", ((Array)_source[key]).Cast<object>())} ]";
                        }
                        else
                        {
                            v.Text = _source[key].ToString();
                        }
                    }
                    else
                    {
                        t.Text = type != null ? type.Name : null;
                        v.Text = "null";
                    }
                }
                catch (Exception)
                {
                    // ignore
                }
            }

            return convertView;
        }

        /// <summary>
        /// While drilled down, Refresh only redraws the current level; the root scope is reloaded
        /// only when the history is empty.
        /// </summary>
        public void Refresh()
        {
            if (_stack == null)
            {
                return;
            }
            if (_stack.Count != 0)
            {
                NotifyDataSetChanged();
                return;
            }

            string n = null;
            // An id that matches no case leaves n null, so the title and icon stay as they are.
            switch (DebugNavigationId)
            {
                case Resource.Id.Closeclipart:
                    n = ShowAppNamespace();
                    break;

                case Resource.Id.Closeclipart1:
                    n = ShowFunctionNamespace();
                    break;

                case Resource.Id.Closeclipart2:
                    n = ShowActionNamespace();
                    break;
            }
            // The Show methods return null when their scope is already shown, so the title and
            // icon change only on an actual switch.
            if (!string.IsNullOrEmpty(n))
            {
                Title = n;
                _fab.Post(() => _fab.SetImageDrawable(_view.Activity?.GetDrawable(Resource.Drawable.ClipartGeneral1)));
            }
        }

        public string ShowAppNamespace()
        {
            // A different scope replaces the current source and drops all history. The reference
            // comparison means the same scope object is kept and only redrawn.
            if (Source == null || Source != _syvatecService.ApplicationScope)
            {
                _stack.Clear();
                _title.Clear();
                Source = _syvatecService.ApplicationScope;
                Title = "APPLICATION";
                return Title;
            }

            NotifyDataSetChanged();
            return null;
        }

        public string ShowFunctionNamespace()
        {
            if (Source == null || Source != _syvatecService.FunctionScope)
            {
                _stack.Clear();
                _title.Clear();
                Source = _syvatecService.FunctionScope;
                Title = "FUNCTION";
                return Title;
            }

            NotifyDataSetChanged();
            return null;
        }

        public string ShowActionNamespace()
        {
            if (Source == null || Source != _syvatecService.ActionScope)
            {
                _stack.Clear();
                _title.Clear();
                Source = _syvatecService.ActionScope;
                Title = "ACTION";
                return Title;
            }

            NotifyDataSetChanged();
            return null;
        }
        #endregion
    }
}
