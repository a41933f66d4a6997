/*
 * Builds a multi-value autocomplete input for a jsonMultiObjectSelector field, wrapped in a
 * TextInputLayoutEx with side margins. The wrapper is attached at once, either into the parent's
 * contents or into the formatref view from the format map. The text view, its adapter and its
 * binding are created in an action queued on _postActions, so they exist only after those actions
 * run.
 */
using System.Collections.Generic;
using Android.Support.Design.Widget;
using Android.Text;
using Android.Util;
using Android.Views.InputMethods;
using Android.Widget;
using Syvatec.Core.Rest.Objects;
using Syvatec.Droid.Adapter;
using Syvatec.Droid.Fragments;
using ViewGroup = Android.Views.ViewGroup;
using Syvatec.Droid.Interfaces;
using static Syvatec.Core.Rest.Objects.jsonViewformatdevice;
using Syvatec.Droid.Components.Families;

namespace Syvatec.Droid.Components
{
    // Android:vbMultiAutocomplete
    // iOS:vbMultiAutocompleteTableViewCell
    public class vbMultiAutocomplete : MultiObjectSelector
    {
        /// <summary>
        /// index is passed unchanged to SetBinding inside the queued action.
        /// </summary>
        protected override void AddComponent(jsonComponent field, object parent, object format, int index)
        {
            ViewGroup layout = parent as ViewGroup;
            if (parent is IContents)
                layout = (parent as IContents).Contents;
            // Any format other than a Dictionary<string, ObjectLayout> leaves layouts null, and
            // the wrapper then goes into layout.
            Dictionary<string, ObjectLayout> layouts = format as Dictionary<string, ObjectLayout>;

            jsonMultiObjectSelector combo = field as jsonMultiObjectSelector;
            TextInputLayoutEx layout1 = new TextInputLayoutEx(SyvatecActivity.Activity)
            {
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
                {
                    LeftMargin = _edgeMargin,
                    TopMargin = 0,
                    RightMargin = _edgeMargin,
                    BottomMargin = 0
                }
            };
            if (layouts == null)
                layout.AddView(layout1);
            else
                (layouts[combo.formatref].View as ViewGroup).AddView(layout1);

            // The closure captures combo, layout1, index and parent, so the deferred setup binds
            // to this field and wrapper even though it runs later.
            _postActions.Add(() =>
            {
                // Suggestions are switched off, and the IME action offers Next to move on from
                // this field.
                MultiAutoCompleteTextViewEx textView = new MultiAutoCompleteTextViewEx(SyvatecActivity.Activity)
                {
                    InputType = InputTypes.TextFlagNoSuggestions,
                    ImeOptions = ImeAction.Next,
                    Focusable = true,
                };
                textView.InitActions(combo.actions);
                textView.SetMaxLines(1);
                textView.SetTextSize(ComplexUnitType.Sp, 16);
                layout1.AddView(textView);

                // The adapter receives the text view, the binding context and the field
                // definition.
                textView.Adapter = new MultiAutocompleteAdapterEx(textView, _bindingContext, combo);

                SetBinding(combo, layout1, layout1, textView, index, parent as IContents);
            });
            // This check runs immediately, before the queued action, so it sees the wrapper's
            // error setting at construction. When error display is off, the zero top and bottom
            // margins become _internalEdge.
            if (layout1.ErrorEnabled == false)
            {
                (layout1.LayoutParameters as LinearLayout.LayoutParams).TopMargin = _internalEdge;
                (layout1.LayoutParameters as LinearLayout.LayoutParams).BottomMargin = _internalEdge;
            }
        }
    }
}
