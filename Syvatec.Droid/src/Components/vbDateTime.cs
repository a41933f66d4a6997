/*
 * Adds a single-line date-time input: a DateTimePickerView wrapped in a TextInputLayoutEx that is
 * placed in the parent view group, in an IContents parent's Contents, or in the format layout
 * named by formatref. The component's actions are attached to the picker before it is bound. After
 * binding, the container's zero top and bottom margins become _internalEdge, but only when its
 * error area is disabled.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Util;
using Android.Content.Res;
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
using Android.Support.V7.App;
using Java.Util;
using Syvatec.Droid.MaterialDesign;
using Android.Support.V4.Content;
using Android.OS.Storage;

namespace Syvatec.Droid.Components
{
    public class vbDateTime : ItemEdit
    {
        protected override void AddComponent(jsonComponent field, object parent, object format, int index)
        {
            ViewGroup root = parent as ViewGroup;
            IContents child_root;
            // An IContents parent takes precedence: the input goes into its Contents rather than
            // into the parent itself.
            if ((child_root = parent as IContents) != null)
            {
                root = child_root.Contents;
            }

            // Params
            var format_views = format as Dictionary<string, jsonViewformatdevice.ObjectLayout>;

            var item_text = field as jsonItemEdit_DateTime;

            // Container
            TextInputLayoutEx container = new TextInputLayoutEx(SyvatecActivity.Activity)
            {
                LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent)
                {
                    LeftMargin = _edgeMargin,
                    TopMargin = 0,
                    RightMargin = _edgeMargin,
                    BottomMargin = 0
                }
            };


            if (format_views == null)
            {
                root.AddView(container);
            }
            else
            {
                // Throws KeyNotFoundException if formatref is not a key of the format layouts.
                var expander = (format_views[item_text.formatref].View as ViewGroup);
                expander.AddView(container);
            }

            var item_datetime = new DateTimePickerView(SyvatecActivity.Activity);

            // Actions
            item_datetime.InitActions(item_text.actions);

            {
                item_datetime.SetMaxLines(1);
                item_datetime.SetTextSize(ComplexUnitType.Sp, 16f);
                container.AddView(item_datetime);
            }

            // The margin step below runs after this call and reads ErrorEnabled from the
            // container: when it is false, top and bottom change from 0 to _internalEdge;
            // otherwise they stay 0.
            SetBinding(item_text, container, container, item_datetime, index, parent as IContents);


            // Margin
            if (container.ErrorEnabled == false)
            {
                (container.LayoutParameters as LinearLayout.LayoutParams).TopMargin = _internalEdge;
                (container.LayoutParameters as LinearLayout.LayoutParams).BottomMargin = _internalEdge;
            }
        }
    }
}
