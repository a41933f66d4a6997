/*
 * Wires an IBindable selector view built for a JSON selector component to the current view model's
 * value store. SetBinding sets the label, either as a hint taken from the title or by binding the
 * layout's Text when the title is a filter or reference. It then binds SelectedObject and, when
 * the field may be mandatory, adds a required validator with a Mandatory binding. Last, it binds
 * Invalidate and keeps the component for saved state. Index 0 and 1 add ":0" and ":1" to the
 * binding names for the two halves of a From/To range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Text;
using Android.Views;
using Syvatec.Core.Filters;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.Validators;
using Syvatec.Droid.Interfaces;

namespace Syvatec.Droid.Components.Families
{
    public class ObjectSelector : ComponentBase
    {
        protected void SetBinding(jsonComponent field, View layout, TextInputLayoutEx layout_text, View component, int index, IContents panel)
        {
            // Used without a null check below, so component must implement IBindable.
            var bindable = component as IBindable;

            var indexText = string.Empty;
            // Title is only dereferenced when non-null here, and a null title yields an empty
            // label in the else branch.
            var isFilter = field.title != null && (field.title.IsFilter || field.title.IsReference);
            // Filter and reference titles get no static label, because their text comes from the
            // binding set up below.
            string label = isFilter ? string.Empty : field.title?.ToString() ?? string.Empty;

            switch (index)
            {
                case 0:
                    indexText = ":0";
                    label = _vm.TextSource.GetText("From");
                    break;
                case 1:
                    indexText = ":1";
                    label = _vm.TextSource.GetText("To");
                    break;
            }

            if (layout_text != null)
            {
                if (isFilter)
                {
                    switch (field.title.Type)
                    {
                        // A filter title is cloned against the current value store, saved under
                        // "<name>_title" and bound to the layout's Text.
                        case SyvatecFilter.ESyvatecFilterType.filter:
                            {
                                var source = $"{field.name}_title";
                                _vm.Current.Value[source] = SyvatecFilter<string>.Clone(field.title, _vm.Current.Value);
                                _vm.Current.AddBind(source, layout_text, EBindingProperties.Text);
                                layout_text.DirectBind(EBindingProperties.Text, _vm.Current.Value[source]);
                                break;
                            }
                        case SyvatecFilter.ESyvatecFilterType.reference:
                            {
                                // A reference title drops its first character and binds Text to
                                // that key directly, storing nothing.
                                var source = field.title.Value.ToString().Substring(1);
                                _vm.Current.AddBind(source, layout_text, EBindingProperties.Text);
                                layout_text.DirectBind(EBindingProperties.Text, _vm.Current.Value[source]);
                                break;
                            }
                    }
                }
                else
                {
                    layout_text.Hint = _style != null && !_style.showlabel ? string.Empty : label;

                    if (field.enabled == null || field.enabled.IsFilter || field.enabled.IsReference || !field.enabled.IsFalse)
                    {
                        // Only a mandatory whose text is exactly "true" adds " *". Filter or
                        // reference values still get a validator below, but no asterisk.
                        if (field.mandatory != null && field.mandatory.ToString() == "true")
                            layout_text.Hint += " *";
                    }
                }
            }

            var validationContext = panel?.ValidationContext;
            if (validationContext == null)
                validationContext = new List<string>();
            var context = validationContext;
            if (indexText == string.Empty)
                context = context.Concat(BindingParameters(field, layout)).ToList();

            // For BindingSource "client" and index 0 the key is "client:0".
            var source2 = $"{field.BindingSource}{indexText}";
            _vm.Current.AddBind(source2, bindable, EBindingProperties.SelectedObject);
            bindable.DirectBind(EBindingProperties.SelectedObject, _vm.Current.Value[source2]);
            bindable.SetBind(EBindingProperties.SelectedObject, source2);

            // Unlike the hint above, this block does not check enabled.
            if (field.mandatory != null)
            {
                if (field.mandatory.IsFilter || field.mandatory.IsReference || !field.mandatory.IsFalse)
                {
                    // One clone serves both the value store (in the filter case) and the
                    // RequiredValidator.
                    var mandatory = SyvatecFilter<bool>.Clone(field.mandatory, _vm.Current.Value);
                    switch (field.mandatory.Type)
                    {
                        case SyvatecFilter.ESyvatecFilterType.filter:
                            {
                                var source = $"{field.name}_mandatory";
                                _vm.Current.Value[source] = mandatory;
                                _vm.Current.AddBind(source, bindable, EBindingProperties.Mandatory);
                                break;
                            }
                        case SyvatecFilter.ESyvatecFilterType.reference:
                            {
                                var source = field.mandatory.Value.ToString().Substring(1);
                                _vm.Current.AddBind(source, bindable, EBindingProperties.Mandatory);
                                break;
                            }
                    }

                    // Errors from this validator are shown on layout_text under "<name>_error"
                    // plus the suffix.
                    _vm.Current.Value.AddValidator(field.name, indexText, new RequiredValidator(field.name, mandatory, context));
                    AddValidateError($"{field.name}_error{indexText}", layout_text);
                }
            }

            var jsonObjectSelector = field as jsonObjectSelector;
            // An explicit invalidate reference loses its first character. If it is missing or was
            // only one character long, "<BindingSource>_invalidate" is used instead.
            var invalidate = jsonObjectSelector?.invalidate?.Substring(1);
            if (string.IsNullOrEmpty(invalidate))
                invalidate = $"{field.BindingSource}_invalidate";
            // Invalidate gets AddBind and SetBind but no DirectBind, unlike SelectedObject.
            _vm.Current.AddBind(invalidate, bindable, EBindingProperties.Invalidate);
            bindable.SetBind(EBindingProperties.Invalidate, invalidate);

            if (component is ISavedState savedState)
                _savedState.TryAdd(field.name, savedState);
        }

        /// <summary>
        /// Empty: this class only wires bindings, through SetBinding.
        /// </summary>
        protected override void AddComponent(jsonComponent field, object parent, object format, int index = -1)
        {
        }
    }
}
