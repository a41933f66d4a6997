/*
 * Renders a string edit field as an EditTextEx inside a TextInputLayoutEx, optionally masked as a
 * password and limited in length. When the field sits directly in an ExpansionPanelView, the first
 * such field also supplies that panel's delegates for secondary text and its enabled test.
 */
using System.Collections.Generic;
using Android.OS;
using Android.Text;
using Android.Views.InputMethods;
using Android.Widget;
using Plugin.CurrentActivity;
using Syvatec.Core.Rest.Objects;
using Syvatec.Droid.Adapter;
using Syvatec.Droid.Interfaces;
using Syvatec.Droid.Fragments;
using Android.Views;
using Syvatec.Core.Filters;
using Android.Graphics;
using Syvatec.Droid.MaterialDesign.ExpansionPanel;
using System;
using Android.InputMethodServices;

namespace Syvatec.Droid.Components {
    public class vbText : Families.ItemEdit {
        protected override void AddComponent(jsonComponent field, object parent, object format, int index) {
            ViewGroup _parent = (parent as ViewGroup);
            bool full_view = false;
            if(parent is IContents icontents) {
                full_view = true; 
                _parent = icontents.Contents;
            }

            var view_format = format as Dictionary<string, jsonViewformatdevice.ObjectLayout>;

            var text = field as jsonItemEdit_String;
            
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
                (view_format[text.formatref].View as ViewGroup).AddView(layout);
            }

            {
                // A mask switches to the password variation, so typed characters are hidden.
                InputTypes type = text.mask ? InputTypes.ClassText | InputTypes.TextVariationPassword : InputTypes.ClassText;

                // Done finishes input on this field instead of moving to the next one.
                EditTextEx edit = new EditTextEx(SyvatecActivity.Activity) {
                    InputType = type,
                    ImeOptions = ImeAction.Done
                };
                edit.InitActions(text.actions);
                edit.SetMaxLines(1);
                edit.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);

                layout.AddView(edit);

                if(text.length?.IsFilter == true || text.length?.IsReference == true) {
                    switch(text.length.Type) {
                        case SyvatecFilter.ESyvatecFilterType.filter:
                            break;
                        case SyvatecFilter.ESyvatecFilterType.reference:
                            break;
                    }
                } else if(text.length != null) {
                    try {
                        var length = System.Convert.ToInt32(text.length.Value);
                        edit.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(length) });
                    }
                    catch {
                        
                    }
                }

                // Assign on pop up enabled and edit text content
                if(full_view) {
                    if(parent is ExpansionPanelView expansion_parent) {
                        // Only the first field reaching this panel sets the delegates. The text
                        // delegate reads edit.Text each time it is called, so it returns the
                        // current content. The field counts as enabled when it has no enabled
                        // rule, when the rule is a filter or a reference, or when the rule is
                        // true.
                        if(expansion_parent.SetSecondaryText == null) {
                            expansion_parent.SetSecondaryText = () => edit.Text;
                            expansion_parent.SetSecondaryEnabled = () => text.enabled == null || (text.enabled.IsFilter || text.enabled.IsReference || text.enabled.IsTrue);
                        }
                    }
                }
                
                SetBinding(text, layout, layout, edit, index, parent as IContents);
            }

            // With no error line, the zero top and bottom margins are replaced by _internalEdge.
            if(!layout.ErrorEnabled) {
                (layout.LayoutParameters as LinearLayout.LayoutParams).TopMargin = _internalEdge;
                (layout.LayoutParameters as LinearLayout.LayoutParams).BottomMargin = _internalEdge;
            }
        }
    }
}
