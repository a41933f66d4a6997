/*
 * Shows a jsonItemSelector field as a labelled switch row: a TextView with the title that takes up
 * the free width and a SwitchEx on the right. The switch is given the field's primitive and values
 * list before binding. The row goes into the parent, its IContents.Contents, or the format entry
 * named by formatref, and SetBinding links the switch to the field at index. Nothing is queued on
 * _postActions.
 */
using System;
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
    public class vbSwitchSelector : ItemSelector
    {
        protected override void AddComponent(jsonComponent field, object parent, object format, int index)
        {
            // Replaced by Contents for IContents containers; used only when format is not a
            // dictionary.
            var view = parent as Android.Views.ViewGroup;

            // Container / Detailview
            if (parent is IContents iContents)
            {
                view = iContents.Contents;
            }

            var oFormat = format as Dictionary<string, ObjectLayout>;
            jsonItemSelector _field = field as jsonItemSelector;

            // The bottom margin is fixed at _internalEdge and the top margin is 0; no later
            // adjustment changes them.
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

            // The formatref lookup throws KeyNotFoundException when the key is missing from the
            // format dictionary.
            if (oFormat == null)
            {
                view.AddView(bollayout);
            }
            else
            {
                (oFormat[_field.formatref].View as Android.Views.ViewGroup).AddView(bollayout);
            }

            // Width 0 with Weight 1 makes the label stretch and push the switch to the right edge.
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

            // Primitive and ItemsSource are set in the initializer, so the switch already holds
            // the field's values when SetBinding runs.
            var switchEx = new Syvatec.Droid.MaterialDesign.SwitchEx(SyvatecActivity.Activity)
            {
                LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent)
                {
                    TopMargin = _internalEdge,
                    BottomMargin = _internalEdge,
                    Gravity = GravityFlags.CenterVertical | GravityFlags.Right
                },
                Primitive = _field.primitive,
                ItemsSource = _field.values
            };
            bollayout.AddView(switchEx);

            // The row is passed as the container, with null as the second layout argument.
            SetBinding(_field, bollayout, null, switchEx, index, parent as IContents);
        }
    }
}
