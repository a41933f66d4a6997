/*
 * Builds the root of a dynamic form screen from a jsonComponent_Form. Add stores the fragment,
 * service and view model in the shared component fields and applies the read-only flag, title and
 * breadcrumb. It then creates a vertical container, wrapped in a ScrollView when width is
 * non-zero, and has each form field and command render itself into it. Panels queue background
 * tasks on ComponentBase._panelTasks, so Add blocks until all of them finish. Only then does it
 * queue the delegate that attaches the form to the original parent.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using MvvmCross;
using MvvmCross.Commands;
using Plugin.CurrentActivity;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.ViewModels;
using Syvatec.Droid.Adapter;
using Syvatec.Droid.Interfaces;
using Syvatec.Droid.Fragments;
using System;
using MvvmCross.Exceptions;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views;
using Android.Webkit;
using Android.Content;
using Syvatec.Core.Filters;
using Syvatec.Core.Interfaces;

namespace Syvatec.Droid.Components {
    // Set up form to be filled
	public class vbForm : ComponentBase {
        public override void Add(IRestInterface json, DynamicFragment dynamicView, object parent, object format) {
            // Captured before parent is reassigned to the inner container below; the finished form
            // is added to this view.
            ViewGroup _parent = (parent as ViewGroup);

            _dynamicView = dynamicView;
            _syvatecService = _dynamicView._syvatecService;
            _vm = _dynamicView.ViewModel;
            _style = null;

            View view_form = null;

            var form = json as jsonComponent_Form;

            // Read-only state is evaluated against the current record value; with no readonly
            // entry the screen is editable.
            if(form._readonly != null) {
                using(var readonly_ = new SyvatecFilter<bool>(form._readonly.ToString(), _vm.Current.Value)) {
                    _dynamicView.IsReadOnly = readonly_;
                }
            }
            else {
                _dynamicView.IsReadOnly = false;
            }

            // The title is resolved now but is written to the fragment and the activity only when
            // post actions run.
            using(var title = new SyvatecFilter<string>(form.title.ToString(), _vm.Current.Value)) {
                _postActions.Add(delegate () {
                    _dynamicView._title = SyvatecActivity.Activity.Title = ((string)title.Value);
                });
            }

            if(form.info != null) {
                using(var breadcrumb = new SyvatecFilter<string>(form.info.ToString(), _vm.Current.Value)) {
                    // A reference keeps the breadcrumb bound. Leading '&' characters are stripped
                    // to get the bound name, so "&customer" binds to customer.
                    if(breadcrumb.IsReference) {
                        _vm.Current.AddBind(form.info.ToString().TrimStart(new char[]{'&'}), _dynamicView, EBindingProperties.BreadCrumb);
                    }
                    
                    // A null resolved value is stored as an empty breadcrumb, which the final post
                    // action turns into a hidden breadcrumb view.
                    _vm.AddBreadCrumb(((string)breadcrumb.Value) ?? string.Empty);
                }
            } else {
                _vm.AddBreadCrumb(string.Empty);
            }

            // If "width" is different from 0, insert an ScrollView to the root of the form.
            if(form.width != 0) {
                dynamicView._scrollview = new ScrollView(SyvatecActivity.Activity) {
                    LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent),
                    FillViewport = true
                };

                dynamicView._scrollview.SetPadding(0, dynamicView._scrollview.DipsToPixels(16), 0, dynamicView._scrollview.DipsToPixels(8));

                view_form = dynamicView._scrollview;

                var contentView = new LinearLayout(SyvatecActivity.Activity) {
                    Orientation = Orientation.Vertical,
                    LayoutParameters = new ViewGroup.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent),
                    Focusable = true,
                    FocusableInTouchMode = true
                };

                dynamicView._scrollview.AddView(contentView);

                parent = contentView;
                // Format is cleared so the form's direct children go straight into the new
                // container rather than into a view-format cell.
                format = null;
            } else {
                // Otherwise the content of the form is not placed inside a scrollview
                var linear = new LinearLayout(SyvatecActivity.Activity) {
                    Orientation = Orientation.Vertical,
                    LayoutParameters = new ViewGroup.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent),
                    Focusable = true,
                    FocusableInTouchMode = true
                };
                view_form = linear;
                parent = linear;
                format = null;
            }

            foreach(IRestField field in form.formfields) {
                field.View(dynamicView, parent, format);
            }
            
            foreach(jsonComponent_Command command in form.actions) {
                command.View(dynamicView, parent, format);
            }

            if(form.width != 0) {
                // Only scrolling forms get this hidden, zero-height filler, appended after every
                // field and command.
                dynamicView._filler = new LinearLayout(SyvatecActivity.Activity) {
                    Orientation = Orientation.Vertical,
                    LayoutParameters = new ViewGroup.LayoutParams(LinearLayout.LayoutParams.MatchParent, 0),
                    Focusable = false,
                    FocusableInTouchMode = false,
                    Visibility = ViewStates.Gone
                };
                (parent as LinearLayout).AddView(dynamicView._filler);
            }

            // Tasks are taken until the bag is empty. A nested panel adds its own task while its
            // parent panel's task runs, so the count is rechecked after each Wait.
            while(ComponentBase._panelTasks.Count > 0) {
                if(ComponentBase._panelTasks.TryTake(out var task)) {
                    task.Wait();
                }
            }

            // Add components to the screen
            _postActions.Add(delegate () {
                if(!string.IsNullOrEmpty(_vm.BreadCrumb)) {
                    dynamicView._breadcrumb.Path = _vm.BreadCrumb;
                }
                else {
                    dynamicView._breadcrumb.Visibility = ViewStates.Gone;
                }

                _parent.AddView(view_form);
            });
        }

        /// <summary>
        /// Left empty; a form is built entirely in Add.
        /// </summary>
        protected override void AddComponent(jsonComponent field, object parent, object format, int index = -1) {
        }
	}
}
