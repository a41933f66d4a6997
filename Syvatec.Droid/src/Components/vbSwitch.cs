/*
 * Shows a jsonItemEdit_Bool field as a horizontal row: a title TextView that takes up the free
 * width and a SwitchEx on the right. The row is placed in the parent, in its IContents.Contents,
 * or in the format entry named by formatref. SetBinding then connects the switch to the field at
 * index. Everything is built at once, and nothing is added to _postActions.
 */
using System.Collections.Generic;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Platforms.Android.Binding.Target;
using MvvmCross.Plugin.Messenger;
using Plugin.CurrentActivity;
using System;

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
    public class vbSwitch : ItemEdit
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
            jsonItemEdit_Bool _field = field as jsonItemEdit_Bool;

            // The bottom margin is fixed at _internalEdge and the top margin stays 0, because this
            // row has no ErrorEnabled adjustment.
            var bollayout = new LinearLayout(SyvatecActivity.Activity)
            {
                LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent)
                {
                    LeftMargin = _edgeMargin,
                    TopMargin = 0,
                    RightMargin = _edgeMargin,
                    BottomMargin = _internalEdge
                },
                Orientation = Orientation.Horizontal
            };

            // A null format adds the row to view; otherwise the entry for _field.formatref must
            // exist or the indexer throws.
            if (oFormat == null)
            {
                view.AddView(bollayout);
            }
            else
            {
                (oFormat[_field.formatref].View as Android.Views.ViewGroup).AddView(bollayout);
            }

            // Width 0 with Weight 1 lets the label fill whatever space the switch leaves. A null
            // title gives null Text.
            var text = new TextView(SyvatecActivity.Activity)
            {
                Text = _field.title?.ToString(),
                LayoutParameters = new LinearLayout.LayoutParams(0, LinearLayout.LayoutParams.WrapContent)
                {
                    TopMargin = _internalEdge,
                    BottomMargin = _internalEdge,
                    Weight = 1,
                    Gravity = GravityFlags.CenterVertical
                }
            };
            text.SetTextSize(ComplexUnitType.Sp, 16);

            bollayout.AddView(text);

            // Added after the label, so it sits at the row's right end.
            var check = new Syvatec.Droid.MaterialDesign.SwitchEx(SyvatecActivity.Activity)
            {
                LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent)
                {
                    TopMargin = _internalEdge,
                    BottomMargin = _internalEdge,
                    Gravity = GravityFlags.CenterVertical | GravityFlags.Right
                }
            };
            bollayout.AddView(check);

            // bollayout is passed as the container and null as the second layout argument; the
            // TextInputLayoutEx components pass their layout in both places.
            SetBinding(_field, bollayout, null, check, index, parent as IContents);
        }
    }
}
