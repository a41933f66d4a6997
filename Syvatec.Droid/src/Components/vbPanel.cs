/*
 * Renders a form panel either as a collapsible ExpansionPanelView or as a plain PanelView with a
 * caption. The container is attached and given its ValidationContext synchronously, and its fields
 * and commands are then built on a background task added to _panelTasks, which vbForm waits on.
 * For collapsible panels that task also registers a PanelValidator under the panel name and makes
 * each child field notify the panel on change. It also binds the panel's error status. Nesting
 * depth, taken from an IContents parent, drives shading and full-screen behaviour.
 */
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using Plugin.CurrentActivity;
using Syvatec.Core.Filters;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.Validators;
using Syvatec.Core.ViewModels;
using Syvatec.Droid.Interfaces;
using Syvatec.Droid.Adapter;
using Syvatec.Droid.Fragments;
using Syvatec.Droid.MaterialDesign.ExpansionPanel;
using Syvatec.Droid.Views;
using System;
using System.Linq;
using System.Threading.Tasks;
using View = Android.Views.View;

namespace Syvatec.Droid.Components {
	// Set up panel in form
	public class vbPanel : ComponentBase {
        public override void Add(IRestInterface json, DynamicFragment dynamicView, object parent, object format) {
            ViewGroup _parent = (parent as ViewGroup);
            bool full_view = false;
            int level = 0;
            // A panel inside another IContents is one level deeper and renders into that parent's
            // Contents; top-level panels stay at level 0.
            if(parent is IContents icontents) {
                full_view = true;
                _parent = icontents.Contents;
                level = icontents.Level + 1;
            }

            var view_format = format as Dictionary<string, jsonViewformatdevice.ObjectLayout>;

            _dynamicView = dynamicView;
            _syvatecService = _dynamicView._syvatecService;
            _vm = _dynamicView.ViewModel;
            _style = null;

            var panel = json as jsonComponent_Panel;

            bool expanded = panel.status == jsonComponent_Panel.EComponentPanelStatus.expanded;

            ExpansionPanelView _expansion = null;

            var validator_list = (parent as IContents)?.ValidationContext;

            if(panel.collapsable) {
                // Nested expansion panels always start collapsed and allow full screen; only
                // top-level ones honour the expanded status.
                _expansion = new ExpansionPanelView(SyvatecActivity.Activity, _dynamicView) {
                    Title = panel.title.ToString(),
                    IsExpanded = full_view ? false : expanded,
                    Level = level,
                    ParentPanel = parent as IContents,
                    AllowFullScreen = full_view
                };

                _stackExpansionPanel.Push(_expansion);

                // Registering with the enclosing expansion panel lets it track its child panels.
                if(full_view) {
                    if(parent is ExpansionPanelView parent_panel) {
                        parent_panel.ChildPanels.Add(_expansion);
                    }
                }

                // Deeper levels get darker greys: white at level 0, then 242, 230, 217 and 204 per
                // channel, and 191 for level 5 and beyond.
                switch(level) {
                    case 0 :
                        _expansion.SetBackgroundColor(Android.Graphics.Color.White);
                        break;
                    case 1:
                        _expansion.SetBackgroundColor(new Android.Graphics.Color(242, 242, 242));
                        break;
                    case 2:
                        _expansion.SetBackgroundColor(new Android.Graphics.Color(230, 230, 230));
                        break;
                    case 3:
                        _expansion.SetBackgroundColor(new Android.Graphics.Color(217, 217, 217));
                        break;
                    case 4:
                        _expansion.SetBackgroundColor(new Android.Graphics.Color(204, 204, 204));
                        break;
                    default:
                        _expansion.SetBackgroundColor(new Android.Graphics.Color(191, 191, 191));
                        break;

                }
                
                if(_expansion != null) {
                    // TryAdd keeps the first panel stored under a name; a later panel with the
                    // same name is not saved.
                    _savedState.TryAdd(panel.name, _expansion);
                }

                if(view_format == null) {
                    _parent.AddView(_expansion);
                } else {
                    (view_format[panel.formatref].View as ViewGroup).AddView(_expansion);
                }

                _expansion.ValidationContext = BindingParameters(panel, _expansion).ToList();

                parent = _expansion;
                // When a format is named, children use a column layout built inside the panel's
                // Contents for the current orientation; the column count is discarded.
                format = !string.IsNullOrEmpty(panel.format) ? _syvatecService.ViewFormat.LayoutFormat(panel.format, _expansion.Contents, _dynamicView, _dynamicView.DeviceOrientation.ToString(), out int nColumns) : null;

            } else {
                var _lay_pan = new PanelView(SyvatecActivity.Activity) {
                    Orientation = Orientation.Vertical,
                    LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent,LinearLayout.LayoutParams.WrapContent),
                    Level = level,
                    ParentPanel = parent as IContents
                };
                
                var panel_title = new TextView(SyvatecActivity.Activity) {
                    Text = panel.title.ToString()
                };
                
                panel_title.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent,LinearLayout.LayoutParams.WrapContent) {
                                        LeftMargin = _edgeMargin,
                                        RightMargin = _edgeMargin,
                                        BottomMargin = _internalEdge / 2
                                    };
                // 137.7 converts to an alpha of 138 out of 255, dimming the caption text.
                panel_title.SetTextColor(panel_title.TextColors.WithAlpha(System.Convert.ToInt32(137.7)));
                panel_title.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
                
                _lay_pan.AddView(panel_title);

                if(view_format == null) {
                    _parent.AddView(_lay_pan);
                } else {
                    (view_format[panel.formatref].View as ViewGroup).AddView(_lay_pan);
                }

                _lay_pan.ValidationContext = BindingParameters(panel, _lay_pan).ToList();

                parent = _lay_pan;
                format = !string.IsNullOrEmpty(panel.format) ? _syvatecService.ViewFormat.LayoutFormat(panel.format, _lay_pan, _dynamicView, _dynamicView.DeviceOrientation.ToString(), out int nColumns) : null;
            }

            // The delegate reads parent and format after their reassignment above, so the child
            // fields land inside this panel's own container.
            _panelTasks.Add(Task.Run(delegate() {
                try {
                    if(panel.collapsable) {
                        List<string> validator_dependencies = new List<string>();

                        foreach(IRestField field in panel.formfields) {
                            field.View(dynamicView, parent, format);

                            var searchable = field as jsonSearchable;

                            // Range-search fields hold two values, so both become dependencies: a
                            // field named price adds price:0 and price:1.
                            if(searchable is jsonSearchable && searchable.searchoptions == jsonSearchable.EFieldSearchOptions.range) {
                                validator_dependencies.Add(((field as jsonFamily).name) + ":0");
                                validator_dependencies.Add(((field as jsonFamily).name) + ":1");
                            } else {
                                validator_dependencies.Add((field as jsonFamily).name);
                            }

                            // Add the dependency to call the validator by field changes.
                            _vm.Current.Value.AddNotifyChange((field as jsonFamily).name, new[] { panel.name });
                        }

                        // The validator uses the ValidationContext set on the expansion panel
                        // above and is tied to every dependency collected in the loop.
                        _vm.Current.Value.AddValidator(panel.name, new PanelValidator(panel.name, validator_dependencies, (parent as IContents).ValidationContext), validator_dependencies);

                        var panel_error_name = $"{panel.name}_error";
                        // The expansion panel's ErrorStatus follows the value named after the
                        // panel plus "_error".
                        _vm.Current.AddBind(panel_error_name, _expansion, EBindingProperties.ErrorStatus);

                        // Here parent is this panel's own expansion view. It applies when the view
                        // is nested and either has no list or has a list with an external items
                        // source; its contents then get a top margin of _edgeMargin.
                        if(parent is ExpansionPanelView expansion_parent && expansion_parent.AllowFullScreen && (expansion_parent.List == null || expansion_parent.List.ExternalItemsSource)) {
                            var _view_container = expansion_parent.Contents;
                            _view_container.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent,LinearLayout.LayoutParams.WrapContent) {TopMargin = _edgeMargin};
                        }

                    } else {
                        foreach(IRestField field in panel.formfields) {
                            field.View(dynamicView, parent, format);
                        }
                    }

                    foreach(jsonComponent_Command command in panel.actions) {
                        command.View(dynamicView, parent, format);
                    }
                } catch(Exception ex) {
                    ex.Message.ToString();
                }
            }));
        }

        /// <summary>
        /// Left empty; panels are built in Add.
        /// </summary>
        protected override void AddComponent(jsonComponent field, object parent, object format, int index = -1) {
        }
	}
}
