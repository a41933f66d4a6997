/*
 * Builds a time entry for a jsonItemEdit_Time field: a TimePickerView inside a TextInputLayoutEx.
 * The layout is placed in the parent, its IContents.Contents, or the format entry named by
 * formatref. The picker is created, added and bound right away, not through _postActions, so the
 * field exists as soon as this method returns.
 */
using System;
using System.Collections.Generic;

using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Util;
using Android.Widget;

using MvvmCross.Platforms.Android.Binding.Target;
using MvvmCross.Plugin.Messenger;

using Plugin.CurrentActivity;

using Syvatec.Core;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Rest.Objects;
using static Syvatec.Core.Rest.Objects.jsonViewformatdevice;

using Syvatec.Droid.Adapter;
using Syvatec.Droid.Bindings;
using Syvatec.Droid.Components.Families;
using Syvatec.Droid.Interfaces;

using Application = Android.App.Application;
using Uri = Android.Net.Uri;

namespace Syvatec.Droid.Components
{
    public class vbTime : ItemEdit
    {
        protected override void AddComponent(jsonComponent field, object parent, object format, int index)
        {
            // Replaced by Contents when the parent is an IContents container.
            var view = parent as Android.Views.ViewGroup;

            // Container / Detailview
            if (parent is IContents iContents)
            {
                view = iContents.Contents;
            }

            var oFormat = format as Dictionary<string, ObjectLayout>;
            jsonItemEdit_Time _field = field as jsonItemEdit_Time;

            var layout = new TextInputLayoutEx(SyvatecActivity.Activity)
            {
                LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent)
                {
                    LeftMargin = _edgeMargin,
                    TopMargin = 0,
                    RightMargin = _edgeMargin,
                    BottomMargin = 0
                }
            };

            // A null format puts the layout into view; otherwise formatref must be a key of the
            // dictionary.
            if (oFormat == null)
            {
                view.AddView(layout);
            }
            else
            {
                (oFormat[_field.formatref].View as Android.Views.ViewGroup).AddView(layout);
            }

            var viewEx = new TimePickerView(SyvatecActivity.Activity);
            // The field's actions are attached before the picker is added and bound.
            viewEx.InitActions(_field.actions);
            viewEx.SetMaxLines(1);
            viewEx.SetTextSize(ComplexUnitType.Sp, 16);

            layout.AddView(viewEx);

            // The layout is passed both as the container and as the second layout argument.
            SetBinding(_field, layout, layout, viewEx, index, parent as IContents);

            // With error display off, the vertical margins are raised from 0 to _internalEdge,
            // after binding has run.
            if (!layout.ErrorEnabled)
            {
                (layout.LayoutParameters as LinearLayout.LayoutParams).TopMargin = _internalEdge;
                (layout.LayoutParameters as LinearLayout.LayoutParams).BottomMargin = _internalEdge;
            }
        }
    }
}
