/*
 * Renders an integer or currency edit field as an EditTextEx inside a TextInputLayoutEx. The
 * numeric keyboard type is chosen from the field's kind and its allowed range. Unlike the spinner
 * field, the editor and its binding are created immediately rather than through post actions.
 */
using System.Collections.Generic;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.ViewModels;
using Syvatec.Droid.Interfaces;
using Syvatec.Droid.Adapter;
using Syvatec.Droid.Fragments;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Droid.Views;
using Syvatec.Core.Filters;
using System;
using MvvmCross.Binding.ExtensionMethods;

namespace Syvatec.Droid.Components {
    public class vbNumber : Families.ItemEdit {
        protected override void AddComponent(jsonComponent field, object parent, object format, int index) {
            ViewGroup _parent = (parent as ViewGroup);
            if(parent is IContents icontents) {
                _parent = icontents.Contents;
            }

            var view_format = format as Dictionary<string, jsonViewformatdevice.ObjectLayout>;

            InputTypes type = InputTypes.ClassNumber;
            jsonItemEdit edit;
            // Any field that is not jsonItemEdit_Integer is cast as currency and also allows a
            // decimal point.
            if(field is jsonItemEdit_Integer) {
                edit = field as jsonItemEdit_Integer;
            } else {
                edit = field as jsonItemEdit_Currency;
                type |= InputTypes.NumberFlagDecimal;
            }
                

            TextInputLayoutEx layout = new TextInputLayoutEx(SyvatecActivity.Activity) {
                LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent,LinearLayout.LayoutParams.WrapContent) {
                    LeftMargin = _edgeMargin,
                    TopMargin = 0,
                    RightMargin = _edgeMargin,
	                BottomMargin = 0
                }
            };
            
            if(view_format == null) {
                _parent.AddView(layout);
            } else {
                (view_format[edit.formatref].View as ViewGroup).AddView(layout);
            }

            // The sign key is allowed only when the minimum is negative. The switch dispatches on
            // the runtime type name because the bound may be Decimal or Int32. An Int32 MinValue
            // of -5 gives ClassNumber | NumberFlagSigned; a minimum of 0, or any other type,
            // leaves the input unsigned.
            if(edit is IRangeValidator range) {
                switch(range.MinValue.GetType().Name) {
                    case "Decimal" when range.MinValue.CompareTo((decimal)0) < 0:
                        type |= InputTypes.NumberFlagSigned;
                        break;
                    case "Int32" when range.MinValue.CompareTo(0) < 0:
                        type |= InputTypes.NumberFlagSigned;
                        break;
                };
            }

            // Next moves focus to the following field instead of finishing input.
            EditTextEx text = new EditTextEx(SyvatecActivity.Activity) {
                InputType = type,
	            ImeOptions = ImeAction.Next
            };
            text.InitActions(edit.actions);
            text.SetMaxLines(1);
            text.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
            layout.AddView(text);

            SetBinding(edit, layout, layout, text, index, parent as IContents);

            // With no error line, the zero top and bottom margins are replaced by _internalEdge.
            if(!layout.ErrorEnabled) {
                (layout.LayoutParameters as LinearLayout.LayoutParams).TopMargin = _internalEdge;
                (layout.LayoutParameters as LinearLayout.LayoutParams).BottomMargin = _internalEdge;
            }
        }
    }
}
