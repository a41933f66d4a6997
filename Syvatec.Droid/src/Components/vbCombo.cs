/*
 * Builds a drop-down entry for a jsonObjectSelector field and places it like the autocomplete
 * component. It chooses the host ViewGroup, attaches a TextInputLayoutEx, and queues on
 * _postActions the creation of a SpinnerView with a SpinnerAdapterEx and the SetBinding call. Only
 * the wrapper is attached right away.
 */
using System.Collections.Generic;

using Android.Runtime;
using Android.Widget;
using Android.Views;
using Android.OS;

using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross;
using MvvmCross.ViewModels;

using Syvatec.Core;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Rest.Objects;
using static Syvatec.Core.Rest.Objects.jsonViewformatdevice;

using Syvatec.Droid.Adapter;
using Syvatec.Droid.Components.Families;
using Syvatec.Droid.Interfaces;

namespace Syvatec.Droid.Components
{
    public class vbCombo : ObjectSelector
    {
        protected override void AddComponent(jsonComponent field, object parent, object format, int index)
        {
            // Uses parent when it is a ViewGroup; an IContents parent replaces it with its
            // Contents.
            var view = parent as Android.Views.ViewGroup;

            // Container / Detailview
            if (parent is IContents iContents)
            {
                view = iContents.Contents;
            }

            var oFormat = format as Dictionary<string, ObjectLayout>;
            jsonObjectSelector combo = field as jsonObjectSelector;
            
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

            // Without a format dictionary the layout goes into view; with one, combo.formatref
            // must be a key or the lookup throws.
            if (oFormat == null)
            {
                view.AddView(layout);
            }
            else
            {
                (oFormat[combo.formatref].View as Android.Views.ViewGroup).AddView(layout);
            }

            _postActions.Add(() =>
            {
                var viewEx = new SpinnerView(SyvatecActivity.Activity);
                // The adapter gets null as its third argument, where the autocomplete adapter gets
                // the field.
                viewEx.Adapter = new Syvatec.Droid.Adapter.SpinnerAdapterEx(viewEx, _bindingContext, null);

                viewEx.SetMaxLines(1);
                viewEx.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);

                layout.AddView(viewEx);

                // Binding runs only after the spinner and its adapter are inside the layout.
                SetBinding(combo, layout, layout, viewEx, index, parent as IContents);
            });

            // With error display off, the vertical margins go from 0 to _internalEdge. This check
            // runs before the queued spinner exists.
            if (!layout.ErrorEnabled)
            {
                (layout.LayoutParameters as LinearLayout.LayoutParams).TopMargin = _internalEdge;
                (layout.LayoutParameters as LinearLayout.LayoutParams).BottomMargin = _internalEdge;
            }
        }
    }
}
