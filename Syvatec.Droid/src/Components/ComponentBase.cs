/*
 * Builds dynamic form components for Android from JSON field descriptions and ties their enabled
 * and visible state to the view model. Add records the current fragment, its service and view
 * model, and skips fields whose layout slot is missing or whose visibility is a fixed false. For
 * range and ask-twice fields, AddRange wraps two AddComponent calls (index 0 and 1) in a captioned
 * panel; other fields go straight to the subclass's AddComponent. Subclasses call
 * BindingParameters to attach bindings, either through the shared static binding set or through
 * IBindable direct binds. The static members are shared by every component type, and Clear resets
 * them along with each component singleton held by MainApplication.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Syvatec.Core.Filters;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Rest;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.ViewModels;
using Syvatec.Droid.Fragments;
using Syvatec.Droid.Interfaces;
using Syvatec.Droid.MaterialDesign.ExpansionPanel;

namespace Syvatec.Droid.Components
{
    /// <summary>
    /// Base for every component type: Add is the entry point and each subclass supplies
    /// AddComponent. Add stores the fragment, service and view model that ApplyStyle and
    /// BindingParameters later read, so it must run before them.
    /// </summary>
    public abstract class ComponentBase
    {
        #region Static Variables

        public static ConcurrentStack<ExpansionPanelView> _stackExpansionPanel { get; set; } = new ConcurrentStack<ExpansionPanelView>();
        public static ConcurrentBag<Task> _panelTasks = new ConcurrentBag<Task>();
        public static ConcurrentBag<Action> _postActions = new ConcurrentBag<Action>();
        public static ConcurrentBag<RelativeLayout> _fabMenus = new ConcurrentBag<RelativeLayout>();

        /// <summary>
        /// Layout sizes read by subclasses; vbDate uses _edgeMargin for side margins and
        /// _internalEdge for vertical margins.
        /// </summary>
        public static int _minContentHeight { get; set; }
        public static int _edgeMargin { get; set; }
        public static int _internalEdge { get; set; }

        public static DynamicFragment _dynamicView;

        /// <summary>
        /// Fluent binding set shared by all components; views that are not IBindable are bound
        /// here, and AddValidateError binds error text here too.
        /// </summary>
        public static MvxFluentBindingDescriptionSet<DynamicFragment, DynamicViewModel> _bindingSet { get; set; }
        public static MvxAndroidBindingContext _bindingContext { get; set; }
        public static ConcurrentDictionary<string, ISavedState> _savedState { get; set; }
        /// <summary>
        /// Resets all shared state before a new dynamic view is built. The binding context is
        /// disposed before its reference is dropped, and each MainApplication component singleton
        /// gets ClearInstance, which in the base also nulls the shared _dynamicView.
        /// </summary>
        public static void Clear()
        {
            _savedState = null;
            _bindingSet = null;

            _bindingContext?.Dispose();
            _bindingContext = null;

            _stackExpansionPanel.Clear();
            _panelTasks.Clear();
            _postActions.Clear();
            _fabMenus.Clear();

            MainApplication._Form.ClearInstance();
            MainApplication._Panel.ClearInstance();
            MainApplication._Date.ClearInstance();
            MainApplication._DateTime.ClearInstance();
            MainApplication._Time.ClearInstance();
            MainApplication._Autocomplete.ClearInstance();
            MainApplication._MultiAutocomplete.ClearInstance();
            MainApplication._Combo.ClearInstance();
            MainApplication._Enumerated.ClearInstance();
            MainApplication._Number.ClearInstance();
            MainApplication._TextArea.ClearInstance();
            MainApplication._Text.ClearInstance();
            MainApplication._ViewList.ClearInstance();
            MainApplication._CheckedViewList.ClearInstance();
            MainApplication._Switch.ClearInstance();
            MainApplication._SwitchSelector.ClearInstance();
            MainApplication._ComboViewList.ClearInstance();
            MainApplication._Attachment.ClearInstance();
        }
        #endregion
        #region Variables

        protected ISyvatecService _syvatecService;
        protected DynamicViewModel _vm;
        protected jsonStyle _style;

        #endregion
        #region Virtual Methods

        /// <summary>
        /// Used to Clear the Instance of Child Classes
        /// </summary>
        public virtual void ClearInstance()
        {
            // _dynamicView is static, so clearing any one component drops the fragment reference
            // for all of them.
            _dynamicView = null;
            _syvatecService = null;
            _vm = null;
            _style = null;
        }
        /// <summary>
        /// Adds a Component to the View
        /// </summary>
        public virtual void Add(IRestInterface json, DynamicFragment dynamicView, object parent, object format)
        {
            // Null when no layout map is given, in which case components are added straight into
            // parent.
            var objectformat = format as Dictionary<string, jsonViewformatdevice.ObjectLayout>;

            _dynamicView = dynamicView;
            _syvatecService = _dynamicView._syvatecService;
            _vm = _dynamicView.ViewModel;
            _style = null;

            #region Check If Range

            if (json is jsonSearchable field)
            {
                // && binds tighter than ||, so the field is skipped in two cases: a layout map is
                // given but has no entry for its non-empty formatref, or its visibility is a fixed
                // value that is false. Filter and reference visibility are left for
                // BindingParameters to bind.
                if ((!string.IsNullOrEmpty(field.formatref)) && (objectformat != null) && (!objectformat.ContainsKey(field.formatref)) ||
                    (field.visible != null) && (!field.visible.IsFilter && !field.visible.IsReference && field.visible.IsFalse))
                    return;

                // A range search or a field asked twice yields two editors in one panel:
                // AddComponent with index 0, then with index 1.
                if ((field.searchoptions == jsonSearchable.EFieldSearchOptions.range) || (field.asktwice == true))
                {
                    // AddRange calls this lambda with its own panel as parent and a null format,
                    // so both halves go into that panel.
                    AddRange(field, (p, f) =>
                    {
                        AddComponent(field, p, f, 0);
                        AddComponent(field, p, f, 1);
                    }, parent, format);
                    return;
                }

                AddComponent(field, parent, format);
            }
            else
            {
                AddComponent(json as jsonComponent, parent, format);
            }

            #endregion
        }
        #endregion
        #region Abstract Methods

        /// <summary>
        /// index is -1 for a single field and 0 or 1 for the two halves of a range.
        /// </summary>
        protected abstract void AddComponent(jsonComponent field, object parent, object format, int index = -1);

        #endregion
        #region Methods

        /// <summary>
        /// Wraps a range field in a vertical panel, adds an optional caption and then the two
        /// editors, and binds the panel's state. parent must be a ViewGroup, because its Resources
        /// are read even when a layout map is used.
        /// </summary>
        protected void AddRange(jsonComponent field, Action<object, object> AddComponents, object parent, object format)
        {
            #region Variables

            var viewgroup = parent as ViewGroup;
            var objectformat = format as Dictionary<string, jsonViewformatdevice.ObjectLayout>;
            // Padding dimension truncated to an int, used as the caption's side margins.
            var size = (int)viewgroup.Resources.GetDimension(Resource.Dimension.fixed_padding);

            #endregion
            #region Contents

            var basepanel = new LinearLayoutEx(SyvatecActivity.Activity)
            {
                Orientation = Orientation.Vertical,

                LayoutParameters = new LinearLayout.LayoutParams(
                    ViewGroup.LayoutParams.MatchParent,
                    ViewGroup.LayoutParams.WrapContent)
            };

            string style = null;

            if (objectformat == null)
            {
                viewgroup.AddView(basepanel);
            }
            else
            {
                // The panel goes into the view mapped to formatref, and that slot's style name is
                // kept for the caption.
                style = objectformat[field.formatref].Style;

                (objectformat[field.formatref].View as ViewGroup).AddView(basepanel);
            }

            // From here on, the editors go into the new panel with no layout map, which sends each
            // AddComponent down its direct AddView path.
            format = null;
            parent = basepanel;

            #endregion

            jsonStyle __style = null;

            // A style name that the service's view format does not define leaves __style null, so
            // the caption keeps its default look.
            if ((style != null) && (_syvatecService.ViewFormat.styles.ContainsKey(style)))
                __style = _syvatecService.ViewFormat.styles[style];

            // The caption is shown unless a defined style has showlabel other than true.
            if ((__style == null) || (__style.showlabel == true))
            {
                #region Text

                var textview = new TextView(SyvatecActivity.Activity) { Text = field.title.ToString() };

                if (true)
                {
                    var layoutparameters = new LinearLayout.LayoutParams(
                        ViewGroup.LayoutParams.MatchParent,
                        ViewGroup.LayoutParams.WrapContent);
                    layoutparameters.LeftMargin = size;
                    layoutparameters.RightMargin = size;

                    textview.LayoutParameters = layoutparameters;

                    // Caption text at 54% opacity: 255 * 0.54 = 137.7, which Convert.ToInt32
                    // rounds to alpha 138.
                    textview.SetTextColor(textview.TextColors.WithAlpha(System.Convert.ToInt32(255 * 0.54)));
                    textview.SetTextSize(ComplexUnitType.Sp, 14);

                    #region Style

                    // Applied after the defaults, so a style's color and size replace the 54% tint
                    // and 14sp.
                    ApplyStyle(textview, style);

                    #endregion

                    basepanel.AddView(textview);
                }

                #endregion
            }

            AddComponents(parent, format);

            // Enabled and visibility bindings go on the whole panel, so the caption and both
            // editors change together.
            BindingParameters(field, basepanel);
        }
        /// <summary>
        /// Turns a style color string into a Color. After '#', the hex digits are parsed as an int;
        /// with six or fewer digits the alpha byte is zero, so alpha is set to 191. For example,
        /// '#FF0000' becomes (191, 255, 0, 0), while '#80FF0000' keeps alpha 128. Other strings go
        /// to Color.ParseColor.
        /// </summary>
        private Color GetColor(string color)
        {
            Color value;

            if (color.StartsWith("#"))
            {
                color = color.Replace("#", "");
                int colorval = int.Parse(color, System.Globalization.NumberStyles.AllowHexSpecifier);
                int a = Color.GetAlphaComponent(colorval);
                int r = Color.GetRedComponent(colorval);
                int g = Color.GetGreenComponent(colorval);
                int b = Color.GetBlueComponent(colorval);

                if (color.Length <= 6)
                    a = 191;

                value = Color.Argb(a, r, g, b);

            }
            else
            {
                value = Color.ParseColor(color);
            }

            return value;
        }
        /// <summary>
        /// Applies a named style from the service's view format. Background color goes to any view;
        /// text color, size, font attributes and alignment go only to TextViews. A size of 0 or a
        /// none value leaves that property as it was, and an empty or unknown style name changes
        /// nothing.
        /// </summary>
        private void ApplyStyle(View view, string style)
        {
            if (!string.IsNullOrEmpty(style) && (_syvatecService.ViewFormat.styles.ContainsKey(style)))
            {
                var __style = _syvatecService.ViewFormat.styles[style];

                if (!string.IsNullOrEmpty(__style.backcolor))
                    view.SetBackgroundColor(GetColor(__style.backcolor));

                if (view is TextView)
                {
                    if (!string.IsNullOrEmpty(__style.color))
                        (view as TextView).SetTextColor(GetColor(__style.color));

                    if (__style.size != default)
                        (view as TextView).SetTextSize(ComplexUnitType.Sp, __style.size);

                    if (__style.fontattributes != jsonStyle.EStyleFontAttributes.none)
                    {
                        switch (__style.fontattributes)
                        {
                            case jsonStyle.EStyleFontAttributes.bold: (view as TextView).SetTypeface(null, TypefaceStyle.Bold); break;
                            case jsonStyle.EStyleFontAttributes.italic: (view as TextView).SetTypeface(null, TypefaceStyle.Italic); break;
                            case jsonStyle.EStyleFontAttributes.bolditalic: (view as TextView).SetTypeface(null, TypefaceStyle.BoldItalic); break;
                        }
                    }

                    if (__style.textalign != jsonStyle.EStyleAlign.none)
                    {
                        switch (__style.textalign)
                        {
                            case jsonStyle.EStyleAlign.left: (view as TextView).Gravity = GravityFlags.Left | GravityFlags.CenterVertical; break;
                            case jsonStyle.EStyleAlign.center: (view as TextView).Gravity = GravityFlags.Center; break;
                            case jsonStyle.EStyleAlign.right: (view as TextView).Gravity = GravityFlags.Right | GravityFlags.CenterVertical; break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Turns on the layout's error area and binds its Error text to the current values under
        /// the field name, so a message stored under that name shows on the layout.
        /// </summary>
        protected void AddValidateError(string name, TextInputLayoutEx layout)
        {
            layout.ErrorEnabled = true;

            _bindingSet.Bind(layout).For(x => x.Error).To(vm => vm.Current.Value[name]);
        }
        /// <summary>
        /// Binds the view's Enabled and Visibility to the field's enabled and visible settings and
        /// returns what it bound: view-model keys, plus "disabled" or "hidden" when a fixed value
        /// turned the view off. is_twice adds a _twice suffix so the second editor of a pair gets
        /// its own keys. For example, a read-only view whose field "qty" has a visible filter
        /// returns ["disabled", "qty_visible"].
        /// </summary>
        protected string[] BindingParameters(jsonComponent field, View layout, bool is_twice = false)
        {
            #region Variables

            var parameters = new List<string>();
            var bindable = layout as IBindable;
            var bind_name = field.name;
            var source = field.BindingSource;

            if (is_twice == true)
            {
                source = $"{source}_twice";
                bind_name = $"{bind_name}_twice";
            }

            // The onchange action is registered under the binding source key, and only when a
            // current record exists.
            if ((!string.IsNullOrEmpty(field.onchange)) && (_vm.Current != null))
                _vm.Current.Value.AddChangeAction(source, field.onchange);

            #endregion

            #region Enabled

            // A read-only view disables every component and ignores field.enabled.
            if (_dynamicView.IsReadOnly)
            {
                layout.Enabled = false;

                if (layout.Enabled == false)
                    parameters.Add("disabled");
            }
            else if (field.enabled != null)
            {
                string bind = default;

                switch (field.enabled.Type)
                {
                    case SyvatecFilter.ESyvatecFilterType.reference:

                        // Reference: the filter's text minus its first character is the key of
                        // another value that this view follows.
                        bind = field.enabled.Value.ToString().Substring(1);

                        // Views without IBindable use the MvvmCross fluent binding; IBindable
                        // views register with the current record and get the present value pushed
                        // at once through DirectBind.
                        if (bindable == null)
                            _bindingSet
                                .Bind(layout)
                                .For(x => x.Enabled)
                                .To(vm => vm.Current.Value[bind]);
                        else
                        {
                            _vm.Current.AddBind(bind, bindable, EBindingProperties.Enabled);
                            bindable.DirectBind(EBindingProperties.Enabled, _vm.Current.Value[bind], false);
                        }

                        parameters.Add(bind);

                        break;

                    case SyvatecFilter.ESyvatecFilterType.filter:

                        // Filter: a clone of the filter, made against the current values, is
                        // stored under "<name>_enabled" (e.g. "qty_enabled"), and the view binds
                        // to that key.
                        bind = $"{bind_name}_enabled";

                        _vm.Current.Value[bind] = SyvatecFilter<bool>.Clone(field.enabled, _vm.Current.Value);

                        if (bindable == null)
                            _bindingSet
                                .Bind(layout)
                                .For(x => x.Enabled)
                                .To(vm => vm.Current.Value[bind]);
                        else
                        {
                            _vm.Current.AddBind(bind, bindable, EBindingProperties.Enabled);
                            bindable.DirectBind(EBindingProperties.Enabled, _vm.Current.Value[bind], false);
                        }

                        parameters.Add(bind);

                        break;

                    case SyvatecFilter.ESyvatecFilterType.value:

                        // Fixed value: the flag is read once from its text form, with no binding.
                        layout.Enabled = System.Convert.ToBoolean(field.enabled.ToString());

                        if (layout.Enabled == false)
                            parameters.Add("disabled");

                        break;
                }
            }

            #endregion
            #region Visibility

            if (field.visible != null)
            {
                string bind = default;

                switch (field.visible.Type)
                {
                    case SyvatecFilter.ESyvatecFilterType.reference:

                        bind = field.visible.Value.ToString().Substring(1);

                        // Same two binding paths as for Enabled; the Visibility converter turns
                        // the bound value into a view state.
                        if (bindable == null)
                            _bindingSet
                                .Bind(layout)
                                .For(x => x.Visibility)
                                .To(vm => vm.Current.Value[bind])
                                .WithConversion("Visibility");
                        else
                        {
                            _vm.Current.AddBind(bind, bindable, EBindingProperties.Visibility);
                            bindable.DirectBind(EBindingProperties.Visibility, _vm.Current.Value[bind], false);
                        }

                        parameters.Add(bind);

                        break;

                    case SyvatecFilter.ESyvatecFilterType.filter:

                        bind = $"{bind_name}_visible";

                        // Stored under "<name>_visible", or "<name>_twice_visible" for the second
                        // editor of a pair.
                        _vm.Current.Value[bind] = SyvatecFilter<bool>.Clone(field.visible, _vm.Current.Value);

                        if (bindable == null)
                            _bindingSet
                            .Bind(layout)
                            .For(x => x.Visibility)
                            .To(vm => vm.Current.Value[bind])
                            .WithConversion("Visibility");
                        else
                        {
                            _vm.Current.AddBind(bind, bindable, EBindingProperties.Visibility);
                            bindable.DirectBind(EBindingProperties.Visibility, _vm.Current.Value[bind], false);
                        }

                        parameters.Add(bind);

                        break;

                    case SyvatecFilter.ESyvatecFilterType.value:

                        // False maps to Gone, so the hidden view also frees its space.
                        layout.Visibility = System.Convert.ToBoolean(field.visible.ToString()) ? ViewStates.Visible : ViewStates.Gone;

                        if (layout.Visibility == ViewStates.Gone)
                            parameters.Add("hidden");

                        break;
                }
            }

            #endregion

            return parameters.ToArray();
        }
        #endregion
    }
}
