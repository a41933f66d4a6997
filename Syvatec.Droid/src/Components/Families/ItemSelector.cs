/*
 * Binds a single-choice selector component to the view model's current record. The chosen value
 * goes under the field's binding key, suffixed ":0" or ":1" for range halves. An optional
 * mandatory flag goes under a companion key that the component follows. Unlike the edit family, it
 * registers no validators and discards the tags BindingParameters returns.
 */
using System;
using Android.Views;

using Syvatec.Core.Filters;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.ViewModels;
using Syvatec.Core.Interfaces;
using Syvatec.Droid.Components;
using Syvatec.Droid.Interfaces;

namespace Syvatec.Droid.Components.Families
{
    public class ItemSelector : ComponentBase
    {

        /// <summary>
        /// Index 0 and 1 bind the From and To halves with localised hints; any other index uses the
        /// field title.
        /// </summary>
        protected void SetBinding(jsonComponent field, View layout, TextInputLayoutEx layout_text, View component, int index, Syvatec.Droid.Interfaces.IContents panel)
        {
            var _bindable = component as IBindable;
            String _idstring = String.Empty;

            string _hint = field.title?.ToString() ?? String.Empty;
            switch (index)
            {
                case 0:
                    _idstring = ":0";
                    _hint = _vm.TextSource.GetText("From");
                    break;
                case 1:
                    _idstring = ":1";
                    _hint = _vm.TextSource.GetText("To");
                    break;
            }

            if (layout_text != null)
            {
                layout_text.Hint = (_style == null ? true : _style.showlabel) ? _hint : String.Empty;
            }

            // For example, "country" at index 1 binds to "country:1".
            string _binding = string.Format("{0}{1}", field.BindingSource, _idstring);

            _vm.Current.AddBind(_binding, _bindable, EBindingProperties.Selected);
            _bindable.DirectBind(EBindingProperties.Selected, _vm.Current.Value[_binding]);
            _bindable.SetBind(EBindingProperties.Selected, _binding);

            // The mandatory flag is bound only when the field is not statically disabled and
            // mandatory is a filter, a reference or not false. It is stored as a clone evaluated
            // against current values, under a key such as "country_ismandatory:0".
            if (field.enabled == null || field.enabled.IsFilter || field.enabled.IsReference || !field.enabled.IsFalse)
            {
                if (field.mandatory != null)
                {
                    if (field.mandatory.IsFilter || field.mandatory.IsReference || !field.mandatory.IsFalse)
                    {
                        string _str = string.Format("{0}_ismandatory{1}", field.BindingSource, _idstring);
                        _vm.Current.Value.Add(_str, SyvatecFilter<bool>.Clone(field.mandatory, _vm.Current.Value));
                        _vm.Current.AddBind(_str, _bindable, EBindingProperties.Mandatory);
                        _bindable.DirectBind(EBindingProperties.Mandatory, _vm.Current.Value[_str]);
                        _bindable.SetBind(EBindingProperties.Mandatory, _str);
                    }
                }
            }

            // Don't forget Parameters
            if (_idstring == string.Empty)
            {
                BindingParameters(field, layout, false);
            }

            // Saved state is keyed by field.name, so both range halves share one key.
            var _state = component as ISavedState;
            if (_state != null)
            {
                ComponentBase._savedState.TryAdd(field.name, _state);
            }

        }

        protected override void AddComponent(jsonComponent field, object parent, object format, int index = -1)
        {

        }
    }
}
