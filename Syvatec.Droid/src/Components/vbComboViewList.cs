/*
 * Builds a multi-select picker: a filter text field with a dropdown of matches, a "Selected Items"
 * label, and a list of the chosen objects below it. The container goes into the parent view group,
 * into the Contents of an IContents parent, or into the format layout named by formatref.
 * InternalListView.Init creates the list of selected objects. Adapter wiring and binding are
 * deferred to a post action, where the filter and the dropdown share one ComboListAdapter, which
 * also becomes the list adapter's external adapter. Tapping a dropdown entry adds or removes that
 * object in the list and clears the dropdown.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Text;
using Android.Util;
using Android.OS;
using Android.App;
using Android.Widget;
using Syvatec.Droid.Components.Families;
using Syvatec.Core.Rest;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.ViewModels;
using Syvatec.Droid.Interfaces;
using MvvmCross.Binding.BindingContext;
using Syvatec.Droid.Adapter;
using Android.Support.Design.Widget;
using Syvatec.Droid.Fragments;
using static Syvatec.Core.Rest.Objects.jsonObjectList;
using Syvatec.Droid.MaterialDesign.ExpansionPanel;
using Syvatec.Droid.MaterialDesign;
using Android;

namespace Syvatec.Droid.Components
{
    public class vbComboViewList : MultiObjectSelector
    {
        //-----------------------------------------------------------------------------------------------------
        protected override void AddComponent(jsonComponent field, object parent, object format, int index)
        {
            View listView;
            ViewGroup root;
            // Becomes true only when the parent implements IContents; it then redirects root to
            // that parent's Contents and enables the expansion-panel handling below.
            var is_no_list = false;

            IContents child_root;

            // Root
            root = parent as ViewGroup;
            if ((child_root = parent as IContents) != null)
            {
                is_no_list = true;
                root = child_root.Contents;
            }

            // Params
            var format_views = format as Dictionary<string, jsonViewformatdevice.ObjectLayout>;
            var combolistview = field as jsonMultiObjectSelector;

            ExpansionPanelView expansionPanelView = null;

            // Full screen is allowed only for an IContents parent that is also an
            // ExpansionPanelView, and also on its ParentPanel when that is an ExpansionPanelView
            // too.
            if (is_no_list)
            {
                expansionPanelView = parent as ExpansionPanelView;
                if (expansionPanelView != null)
                {
                    var parentPanel = expansionPanelView.ParentPanel as ExpansionPanelView;
                    if (parentPanel != null)
                        parentPanel.AllowFullScreen = true;
                    expansionPanelView.AllowFullScreen = true;
                }
            }

            // Container
            var container = new CoordinatorLayout(SyvatecActivity.Activity)
            {
                LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent)
            };

            // With format layouts, the container is appended to the layout looked up by formatref;
            // the dictionary indexer throws KeyNotFoundException if that key is absent.
            if (format_views == null)
            {
                root.AddView(container);
            }
            else
            {
                (format_views[combolistview.formatref].View as ViewGroup).AddView(container);
            }

            // ----- Filter scroll -----

            var root_filter = new LinearLayoutEx(SyvatecActivity.Activity)
            {
                LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent)
                {
                    BottomMargin = _internalEdge
                }
            };

            {
                root_filter.Orientation = Orientation.Vertical;
            }

            container.AddView(root_filter);

            // Layouts
            LinearLayoutEx layout_columnd;
            {
                // Vertical column holding the filter field and its dropdown, inset by
                // _internalEdge on both sides, with MaxHeightPerc set to 0.4f.
                layout_columnd = new LinearLayoutEx(SyvatecActivity.Activity)
                {
                    LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent)
                    {
                        LeftMargin = _internalEdge,
                        RightMargin = _internalEdge,
                    },
                    MaxHeightPerc = 0.4f
                };

                layout_columnd.Orientation = Orientation.Vertical;

                root_filter.AddView(layout_columnd);
            }

            // Filter
            TextInputLayoutEx inputEdit;
            {

                inputEdit = new TextInputLayoutEx(SyvatecActivity.Activity)
                {
                    LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent)
                    {
                        TopMargin = root_filter.DipsToPixels(8)
                    }
                };

                inputEdit.Hint = "Filter";

                layout_columnd.AddView(inputEdit);
            }

            // Filter edit
            var filter = new ComboListFilter(SyvatecActivity.Activity)
            {
                InputType = InputTypes.TextFlagNoSuggestions,
                ImeOptions = ImeAction.Next
            };

            // Binds the actions declared on the component to the edit text inside the filter
            // field.
            filter.BaseEditText.InternalInitActions(combolistview.actions);

            {
                filter.SetMaxLines(1);
                filter.SetTextSize(ComplexUnitType.Sp, 16f);
                inputEdit.AddView(filter);
            }

            // Filter scroller
            ScrollableListView filter_result;
            {
                // Starts hidden, and its negative top margin pulls it up under the input; with
                // _internalEdge of 10 the margin is -10 * 3 / 2 = -15 in integer arithmetic.
                filter_result = new ScrollableListView(SyvatecActivity.Activity)
                {
                    LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent)
                    {
                        TopMargin = -_internalEdge * 3 / 2
                    },
                    Visibility = ViewStates.Gone
                };

                filter_result.SetBackgroundColor(new Color(245, 245, 245));

                // The filter keeps this list as its result view, and the same list receives the
                // shared adapter later.
                filter.FilterResult = filter_result;
                layout_columnd.AddView(filter_result);
            }

            // ----- Items name -----
            TextView text_items;
            {
                text_items = new TextView(SyvatecActivity.Activity)
                {
                    LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, root_filter.DipsToPixels(48))
                    {
                        LeftMargin = _internalEdge,
                    },
                    Gravity = GravityFlags.CenterVertical,
                    Text = "Selected Items"
                };

                // Secondary text alpha: 255 * 0.54f = 137.7, which Convert.ToInt32 rounds to 138
                // of 255.
                text_items.SetTextColor(text_items.TextColors.WithAlpha(Convert.ToInt32(255 * 0.54f)));
                text_items.SetTextSize(ComplexUnitType.Sp, 14f);
                root_filter.AddView(text_items);
            }

            // Scroll conteiner
            var items = new LinearLayout(SyvatecActivity.Activity)
            {
                LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, 0, 1f)
            };

            // Height 0 with weight 1 makes the selected-items area take whatever vertical space
            // remains in root_filter after the filter column and the label.
            root_filter.AddView(items);

            {
                // Fills listView through the out parameter; the second output is discarded.
                InternalListView.Init(EObjectSelectorType.MultiSelector, combolistview, _dynamicView, items, null, SyvatecActivity.Activity, _syvatecService, out listView, out _);
            }

            // ----- Set binding -----

            _postActions.Add(() =>
            {
                // Runs later from _postActions. The dropdown reuses the filter's adapter instance,
                // so both show the same matches.
                filter.Adapter = new ComboListAdapter(filter, _bindingContext, combolistview);
                filter_result.Adapter = filter.Adapter;

                // Assumes the list built by InternalListView.Init is a ListViewEx whose adapter is
                // a ListAdapterEx; the list adapter then receives the filter's adapter as its
                // external source.
                var listAdapter = (listView as ListViewEx).Adapter as ListAdapterEx;

                listAdapter.ExternalAdapter = filter.Adapter;

                filter_result.ItemClick += (object sender, AdapterView.ItemClickEventArgs args) =>
                {
                    SyvatecActivity.Activity?.CurrentDynamicFragment?.HideKeyboard();

                    var listadapter = (filter_result.Adapter as ComboListAdapter);

                    // Entries that are not DynamicObject return early, leaving both the selection
                    // and the dropdown unchanged.
                    var item = listadapter.GetRawItem(args.Position) as DynamicObject;

                    if (item == null)
                        return;

                    // Adding or removing the same object again toggles it, and clearing the
                    // dropdown afterwards empties the list of matches.
                    listAdapter.AddOrRemoveExternalItem(item);

                    (filter_result.Adapter as ComboListAdapter).Clear();
                };

                // Reloads only after the adapters are linked, then binds with root_filter as the
                // container and the list as the bound view.
                listAdapter.ReloadItemsSource();
                SetBinding(combolistview, root_filter, null, listView, index, parent as IContents);
            });
        }
    }
}
