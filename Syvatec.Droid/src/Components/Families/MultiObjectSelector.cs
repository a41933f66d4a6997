/*
 * Binds a multi-selection list component to the view model's current record. It uses several
 * related string keys: the items source, an error key, a refresh key, the selected item and, for
 * jsonMultiObjectSelector fields, the checked values. Each key has a default derived from the
 * field's BindingSource or name when no reference is configured. Validators check the list
 * contents and, when the field is mandatory, that something is checked; an enclosing expansion
 * panel is then marked required. Index 0 and 1 suffix most keys with ":0" or ":1" for range
 * halves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;

using Syvatec.Core.Filters;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.ViewModels;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Validators;
using Syvatec.Droid.Components;
using Syvatec.Droid.Interfaces;
using Syvatec.Droid.MaterialDesign.ExpansionPanel;

namespace Syvatec.Droid.Components.Families
{
    public class MultiObjectSelector : ComponentBase
    {

        protected void SetBinding(jsonComponent field, View layout, TextInputLayoutEx layout_text, View component, int index, Syvatec.Droid.Interfaces.IContents panel)
        {
            var _recyclerview = component as ListViewEx;
            var _bindable = component as IBindable;
            string _idstring = string.Empty;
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

            // The items source reference drops its first character. If nothing remains, the
            // default is "{BindingSource}_itemssource", for example "orders_itemssource".
            string _itemssource = ((jsonMultiObjectSelector)field).itemssourceref.Substring(1);
            if (string.IsNullOrEmpty(_itemssource))
            {
                _itemssource = string.Format("{0}_itemssource", field.BindingSource);
            }
            // Range halves use only the panel's validation context; other fields also append the
            // tags returned by BindingParameters.
            List<string> _validationTags = panel?.ValidationContext ?? new List<string>();

            if (_idstring == string.Empty)
            {
                _validationTags = _validationTags.Concat(BindingParameters(field, layout, false)).ToList();
            }
            string _binding = string.Format("{0}{1}", _itemssource, _idstring);
            // A dynamic object list binds its source to the List property. With pagesize -1, the
            // validator checks "{binding}.records", and a pointer key "{binding}_records" drives
            // the recycler view's DynamicCount.
            if ((field is jsonObjectList) && ((jsonObjectList)field).dynamic != null && ((field as jsonObjectList).dynamic.Value))
            {
                if ((field as jsonObjectList).pagesize == -1)
                {
                    _vm.Current.Value.AddValidator(field.name, _idstring, new ListValidator(field.name, string.Concat(_binding, ".records"), _validationTags));
                }

                _vm.Current.AddBind(_binding, _bindable, EBindingProperties.List);
                _bindable.DirectBind(EBindingProperties.List, _vm.Current.Value[_binding]);
                _bindable.SetBind(EBindingProperties.List, _binding);

                if ((field as jsonObjectList).pagesize == -1)
                {
                    _vm.Current.Value.AddPointerOf(string.Concat(_binding, "_records"), string.Concat(_binding, ".records"), jsonModelviewProp.EModelviewPropPrimitive.laststrobj);
                    _vm.Current.AddBind(string.Concat(_binding, "_records"), _recyclerview, EBindingProperties.DynamicCount);
                }
            }
            else
            {
                // A non-dynamic list validates the key itself and resets its value to null before
                // binding DynamicCount to it.
                _vm.Current.Value.AddValidator(field.name, _idstring, new ListValidator(field.name, _binding, _validationTags));
                _vm.Current.Value[_binding] = null;
                _vm.Current.AddBind(_binding, _bindable, EBindingProperties.DynamicCount);
                _bindable.SetBind(EBindingProperties.DynamicCount, _binding);
            }
            

            // The error key, such as "orders_error:0", drives the component's ItemsError property.
            string _str = string.Format("{0}_error{1}", field.name, _idstring);
            _vm.Current.AddBind(_str, _bindable, EBindingProperties.ItemsError);


            // The default refresh key has no index suffix, so both range halves react to the same
            // "{BindingSource}_invalidate" value.
            string _invalidate = ((field as jsonMultiObjectSelector)?.invalidate)?.Substring(1);
            if (string.IsNullOrEmpty(_invalidate))
            {
                _invalidate = string.Format("{0}_invalidate", field.BindingSource);
            }
            _vm.Current.AddBind(_invalidate, _bindable, EBindingProperties.Refresh);
            _bindable.SetBind(EBindingProperties.Refresh, _invalidate);

            // Only null falls back to the default, so a one-character selected reference yields an
            // empty key rather than "{BindingSource}_selected{idstring}".
            string _selected = (field as jsonMultiObjectSelector)?.selected?.Substring(1);
            if (_selected == null)
            {
                _selected = string.Format("{0}_selected{1}", field.BindingSource, _idstring);
            }
            _vm.Current.AddBind(_selected, _bindable, EBindingProperties.Selected);
            _bindable.DirectBind(EBindingProperties.Selected, _vm.Current.Value[_selected]);
            _bindable.SetBind(EBindingProperties.Selected, _selected);

            // Checked values go under BindingSource plus the index suffix, which is separate from
            // the items source key used above.
            if (field is jsonMultiObjectSelector)
            {
                _binding = string.Format("{0}{1}", field.BindingSource, _idstring);


                // This validator is registered under "{name}_CheckedView", so it sits beside, not
                // in place of, any list validator registered under the field name.
                _vm.Current.Value.AddValidator(string.Concat(field.name, "_CheckedView"), _idstring, new CheckedViewListValidator(field.name, component as IRefreshSelectedObjects, _validationTags));

                _vm.Current.AddBind(_binding, _bindable, EBindingProperties.Checked);
                _bindable.DirectBind(EBindingProperties.Checked, _vm.Current.Value[_binding]);
                _bindable.SetBind(EBindingProperties.Checked, _binding);
                if (field.enabled == null || field.enabled.IsFilter || field.enabled.IsReference || !field.enabled.IsFalse)
                {
                    if (field.mandatory != null)
                    {
                        if (field.mandatory.IsFilter || field.mandatory.IsReference || !field.mandatory.IsFalse)
                        {
                            // The required check receives the recycler view's list type. When the
                            // enclosing panel is an ExpansionPanelView, the panel is flagged as
                            // required.
                            _vm.Current.Value.AddValidator(field.name, _idstring, new ListRequiredValidator(field.name, SyvatecFilter<bool>.Clone(field.mandatory, _vm.Current.Value), _validationTags, _recyclerview.ListType));
                            if (panel is ExpansionPanelView _panel)
                            {
                                _panel.IsRequired = true;
                            }
                        }
                    }
                }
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
