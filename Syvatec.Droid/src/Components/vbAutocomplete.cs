/*
 * Builds an autocomplete entry for a jsonObjectSelector field. AddComponent picks the host
 * ViewGroup (the parent itself, its IContents.Contents, or the format entry named by formatref),
 * attaches a TextInputLayoutEx to it, and queues on _postActions the creation of the
 * AutoCompleteTextViewEx, its AutocompleteAdapterEx and the SetBinding call. Only the wrapper
 * layout is attached when this method returns; the editable view and its binding exist once the
 * queued action has been run.
 */
using System.Collections.Generic;

using Android.Runtime;
using Android.Text;
using Android.Widget;
using Android.Views;
using Android.Views.InputMethods;
using Android.OS;

using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross;
using MvvmCross.ViewModels;

using Syvatec.Core;
using Syvatec.Core.Rest.Objects;
using static Syvatec.Core.Rest.Objects.jsonViewformatdevice;

using Syvatec.Droid.Adapter;
using Syvatec.Droid.Components.Families;
using Syvatec.Droid.Interfaces;

namespace Syvatec.Droid.Components
{
    public class vbAutocomplete : ObjectSelector
    {
        protected override void AddComponent(jsonComponent field, object parent, object format, int index)
        {
            // Stays null when parent is neither a ViewGroup nor an IContents; it is only used when
            // no format dictionary is supplied.
            var view = parent as Android.Views.ViewGroup;

            // Container / Detailview
            if (parent is IContents iContents)
            {
                view = iContents.Contents;
            }

            // A null format sends the layout straight into view; otherwise formatref must be a key
            // of the dictionary, or the indexer throws KeyNotFoundException.
            var oFormat = format as Dictionary<string, ObjectLayout>;
            jsonObjectSelector autocomplete = field as jsonObjectSelector;
            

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

            if (oFormat == null)
            {
                view.AddView(layout);
            }
            else
            {
                (oFormat[autocomplete.formatref].View as Android.Views.ViewGroup).AddView(layout);
            }

            // The text view, adapter and binding are built inside a queued action, so at this
            // point only the wrapper layout exists.
            _postActions.Add(() =>
            {
                var viewEx = new AutoCompleteTextViewEx(SyvatecActivity.Activity)
                {
                    InputType = InputTypes.TextFlagNoSuggestions,
                    ImeOptions = ImeAction.Next,
                    Focusable = true
                };

                viewEx.InitActions(autocomplete.actions);
                viewEx.SetMaxLines(1);
                viewEx.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);

                layout.AddView(viewEx);

                // The adapter receives the view, the binding context and the field, and is set
                // after the view joins the layout but before SetBinding.
                viewEx.Adapter = new AutocompleteAdapterEx(viewEx, _bindingContext, autocomplete);
                SetBinding(autocomplete, layout, layout, viewEx, index, parent as IContents);
            });

            // When error display is off, the top and bottom margins change from 0 to
            // _internalEdge. This check runs right after the action is added to _postActions,
            // before the view is created.
            if (!layout.ErrorEnabled)
            {
                (layout.LayoutParameters as LinearLayout.LayoutParams).TopMargin = _internalEdge;
                (layout.LayoutParameters as LinearLayout.LayoutParams).BottomMargin = _internalEdge;
            }
        }
    }
}
