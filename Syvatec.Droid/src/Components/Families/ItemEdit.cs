/*
 * Binds one editable field definition to its Android view and to string keys in _vm.Current.Value,
 * and registers the validators that check it. A subclass builds the views in AddComponent and then
 * calls SetBinding. SetBinding first works out a binding key and a validation name from the index,
 * which marks a From/To range half or an ask-twice entry. It then sets the label, binds any prefix
 * and suffix, and binds the value with a property chosen by the field's type. After that it adds
 * regex, range, required and ask-twice validators, adds an error slot when any validator was
 * added, and records the component for saved state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;

using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.ViewModels;
using Syvatec.Core.Interfaces;
using Syvatec.Droid.Interfaces;
using Syvatec.Core.Filters;
using Syvatec.Core.Validators;
using Syvatec.Droid.Components;

namespace Syvatec.Droid.Components.Families
{
    public class ItemEdit : ComponentBase
    {

        /// <summary>
        /// Index 0 and 1 are the two halves of a pair: From/To, or the first and confirmation
        /// entries of an ask-twice search field. Any other index, including the -1 default, binds
        /// the field once under its plain key with its title as hint. When layout_text is null, the
        /// hint and the error slot are skipped.
        /// </summary>
        protected void SetBinding(jsonComponent field, View layout, TextInputLayoutEx layout_text, View component, int index, IContents panel)
        {
            var _bindable = component as IBindable;
            jsonSearchable _search = null;

            // _search stays null for other field types; the ask-twice branches test it before they
            // use it.
            if (field is jsonSearchable)
            {
                _search = field as jsonSearchable;
            }

            string _name = field.name;

            string _binding = field.BindingSource;
            bool _addvalidation = false;
            bool _addidvalidation = false;
            String _idstring = String.Empty;

            // A title that is a filter or a reference is bound to the layout text further down, so
            // the static hint is left empty.
            bool _ishint = field.title != null && (field.title.IsFilter || field.title.IsReference);

            String _hint = _ishint ? String.Empty : (field.title?.ToString() ?? String.Empty);


            switch (index)
            {
                // Range half: the value key gets a ":0" suffix, so binding "amount" reads and
                // writes "amount:0", and the hint is the localised "From" text.
                case 0:
                    _idstring = ":0";
                    // The first ask-twice entry keeps the plain key and empties the stored value
                    // through the active function's view model, so the field starts blank whenever
                    // it is bound.
                    if (_search != null && _search.asktwice)
                    {
                        _idstring = String.Empty;
                        _syvatecService.ActiveFunction.ViewModel.Current.Value[_binding] = String.Empty;

                        if (!String.IsNullOrEmpty(_search.asktwicefirstlabel))
                        {
                            _hint = _search.asktwicefirstlabel;
                        }
                        else
                        {
                            _hint = String.Empty;
                        }
                    }
                    else
                    {
                        _hint = _vm.TextSource.GetText("From");
                    }
                    break;
                // The ask-twice confirmation entry gets its own key and name, so field "email"
                // binds "email_twice" and its validators register under "email_twice".
                // _addidvalidation later adds the AskTwiceValidator.
                case 1:
                    _idstring = ":1";
                    if (_search != null && _search.asktwice)
                    {
                        _addidvalidation = true;

                        _idstring = String.Empty;
                        _binding = string.Format("{0}_twice", _binding);
                        _name = string.Format("{0}_twice", _name);

                        if (!String.IsNullOrEmpty(_search.asktwicesecondlabel))
                        {
                            _hint = _search.asktwicesecondlabel;
                        }
                        else
                        {
                            _hint = String.Empty;
                        }
                    }
                    else
                    {
                        _hint = _vm.TextSource.GetText("To");
                    }
                    break;
            }



            if (layout_text != null)
            {
                if (_ishint)
                {
                    // A filter title is cloned against the current values and stored under
                    // "{name}_title", for example "city_title", then bound to the layout text. A
                    // reference title drops its first character and binds the remaining key
                    // directly.
                    switch (field.title.Type)
                    {
                        case SyvatecFilter.ESyvatecFilterType.filter:
                            string _t = $"{field.name}_title";
                            _vm.Current.Value[_t] = SyvatecFilter<string>.Clone(field.title, _vm.Current.Value);
                            _vm.Current.AddBind(_t, layout_text, EBindingProperties.Text);
                            layout_text.DirectBind(EBindingProperties.Text, _vm.Current.Value[_t]);
                            break;

                        case SyvatecFilter.ESyvatecFilterType.reference:
                            string _str = field.title.Value.ToString().Substring(1);
                            _vm.Current.AddBind(_str, layout_text, EBindingProperties.Text);
                            layout_text.DirectBind(EBindingProperties.Text, _vm.Current.Value[_str]);
                            break;
                    }
                }
                else
                {
                    // The label shows unless a style exists with showlabel false. The asterisk is
                    // added only when the field is not statically disabled and mandatory's text is
                    // exactly "true", so a mandatory filter or reference gets no asterisk here.
                    layout_text.Hint = (_style == null ? true : _style.showlabel) ? _hint : String.Empty;
                    if ((field.enabled == null) || (field.enabled.IsFilter || field.enabled.IsReference || !field.enabled.IsFalse))
                    {
                        if ((field.mandatory != null) && (field.mandatory.ToString().Equals("true")))
                        {
                            layout_text.Hint += " *";
                        }
                    }
                }
            }

            // Prefix and suffix are references: the first character is dropped and the component's
            // Prefix or Suffix property follows the remaining key.
            if (field.additionalproperties?.ContainsKey("prefix") ?? false)
            {
                string _p = (field.additionalproperties["prefix"] as string).Substring(1);
                _vm.Current.AddBind(_p, _bindable, EBindingProperties.Prefix);
                _bindable.DirectBind(EBindingProperties.Prefix, _vm.Current.Value[_p]);
                _bindable.SetBind(EBindingProperties.Prefix, _p);
            }

            if (field.additionalproperties?.ContainsKey("suffix") ?? false)
            {
                string _s = (field.additionalproperties["suffix"] as string).Substring(1);
                _vm.Current.AddBind(_s, _bindable, EBindingProperties.Suffix);
                _bindable.DirectBind(EBindingProperties.Suffix, _vm.Current.Value[_s]);
                _bindable.SetBind(EBindingProperties.Suffix, _s);
            }

            // Range halves use only the panel's validation context. Other fields also append the
            // tags returned by BindingParameters, which is told whether this is the ask-twice
            // confirmation entry.
            List<string> _validationTags = panel?.ValidationContext ?? new List<string>();

            if (_idstring == string.Empty)
            {
                _validationTags = _validationTags.Concat(BindingParameters(field, layout, _addidvalidation)).ToList();
            }
            // This is the final value key, for example "amount:1", "email_twice" or the plain
            // binding.
            var _bindingsource = string.Format("{0}{1}", _binding, _idstring);
            // Each else-if picks a binding property from the field's type, and the first match
            // wins. Unmatched types, including plain strings, bind as String.
            if (field is jsonItemEdit_Integer)
            {
                _vm.Current.AddBind(_bindingsource, _bindable, EBindingProperties.Int);
                _bindable.DirectBind(EBindingProperties.Int, _vm.Current.Value[_bindingsource]);
                _bindable.SetBind(EBindingProperties.Int, _bindingsource);
            }
            else if ((field is jsonItemEdit_Currency))
            {
                // When a value exists and its registered type is known but is not decimal, the
                // type is reset to decimal? before binding, so the currency control gets a
                // decimal-typed value.
                if ((_vm.Current.Value[_bindingsource] != null) && (_vm.Current.Value.GetType(_bindingsource) != null) && !(_vm.Current.Value.GetType(_bindingsource).Equals(typeof(decimal))))
                {
                    _vm.Current.Value.SetType(_bindingsource, typeof(decimal?));
                }
                _vm.Current.AddBind(_bindingsource, _bindable, EBindingProperties.Currency);
                _bindable.DirectBind(EBindingProperties.Currency, _vm.Current.Value[_bindingsource]);
                _bindable.SetBind(EBindingProperties.Currency, _bindingsource);
            }
            else if (field is jsonItemEdit_DateTime)
            {
                _vm.Current.AddBind(_bindingsource, _bindable, EBindingProperties.DateTime);
                _bindable.DirectBind(EBindingProperties.DateTime, _vm.Current.Value[_bindingsource]);
                _bindable.SetBind(EBindingProperties.DateTime, _bindingsource);
            }
            else if (field is jsonItemEdit_Time)
            {
                _vm.Current.AddBind(_bindingsource, _bindable, EBindingProperties.Time);
                _bindable.DirectBind(EBindingProperties.Time, _vm.Current.Value[_bindingsource]);
                _bindable.SetBind(EBindingProperties.Time, _bindingsource);
            }
            else if (field is jsonItemEdit_Date)
            {
                _vm.Current.AddBind(_bindingsource, _bindable, EBindingProperties.Date);
                _bindable.DirectBind(EBindingProperties.Date, _vm.Current.Value[_bindingsource]);
                _bindable.SetBind(EBindingProperties.Date, _bindingsource);
            }
            else if (field is jsonItemEdit_Bool)
            {
                _vm.Current.AddBind(_bindingsource, _bindable, EBindingProperties.Bool);
                _bindable.DirectBind(EBindingProperties.Bool, _vm.Current.Value[_bindingsource]);
                _bindable.SetBind(EBindingProperties.Bool, _bindingsource);
            }
            else
            {
                _vm.Current.AddBind(_bindingsource, _bindable, EBindingProperties.String);
                _bindable.DirectBind(EBindingProperties.String, _vm.Current.Value[_bindingsource]);
                _bindable.SetBind(EBindingProperties.String, _bindingsource);

                if (field is jsonItemEdit_String)
                {
                    jsonItemEdit_String _field = field as jsonItemEdit_String;
                    // A regex validator is added only when enabled is null or has a value. It is
                    // registered under _name and _idstring, so each range half gets its own.
                    if (field.enabled == null || field.enabled.Value != null)
                    {
                        if ((_field.regex != null) && (_field.regex.Value != null))
                        {
                            _vm.Current.Value.AddValidator(_name, _idstring, new RegExValidator(_name,
                                SyvatecFilter<string>.Clone(_field.regex, _vm.Current.Value), _field.regextext, _validationTags)
                            {
                                ErrorMessage = "Bad format"
                            });
                            _addvalidation = true;
                        }
                    }
                }
            }

            // A range check applies to any field implementing IRangeValidator with CheckRange set,
            // and its bounds are passed through unchanged.
            if (field is IRangeValidator)
            {
                IRangeValidator rangeValidator = field as IRangeValidator;
                if (rangeValidator.CheckRange)
                {
                    _vm.Current.Value.AddValidator(_name, _idstring, new RangeValidator(_name, rangeValidator.MinValue, rangeValidator.MaxValue, _validationTags));
                    _addvalidation = true;
                }
            }

            if (field.enabled == null || field.enabled.Value != null)
            {
                if (((field.mandatory != null) && (field.mandatory.Value != null)))
                {
                    // One clone serves both the validator and the layout. For a filter it is
                    // stored under "{name}_mandatory" so the layout's Mandatory property follows
                    // it. For a reference, the layout binds straight to the referenced key.
                    SyvatecFilter<bool> _mandatory = SyvatecFilter<bool>.Clone(field.mandatory, _vm.Current.Value);
                    switch (field.mandatory.Type)
                    {
                        case SyvatecFilter.ESyvatecFilterType.filter:
                            string _m = $"{_name}_mandatory";
                            _vm.Current.Value[_m] = _mandatory;
                            _vm.Current.AddBind(_m, layout_text, EBindingProperties.Mandatory);
                            break;
                        case SyvatecFilter.ESyvatecFilterType.reference:
                            string _str = field.mandatory.Value.ToString().Substring(1);
                            _vm.Current.AddBind(_str, layout_text, EBindingProperties.Mandatory);
                            break;
                    }

                    _vm.Current.Value.AddValidator(_name, _idstring, new RequiredValidator(_name, _mandatory, _validationTags));
                    _addvalidation = true;
                }
            }

            // Only the ask-twice confirmation entry reaches this. The validator gets the
            // unsuffixed field.name and the configured error label.
            if (_addidvalidation == true)
            {
                _vm.Current.Value.AddValidator(_name, _idstring, new AskTwiceValidator(field.name, _search.asktwiceerrorlabel, _validationTags));
                _addvalidation = true;
            }

            // The error slot key is "{name}_error{idstring}", for example "amount_error:0". It is
            // added only when a layout exists and at least one validator was registered above.
            if ((layout_text != null) && _addvalidation)
            {
                AddValidateError($"{_name}_error{_idstring}", layout_text);
            }

            // Saved state is keyed by field.name, not _name, so both range halves and both
            // ask-twice entries use the same key.
            ISavedState _state = component as ISavedState;
            if (_state != null)
            {
                ComponentBase._savedState.TryAdd(field.name, _state);
            }
        }

        /// <summary>
        /// Left empty here; subclasses such as vbTextArea override it to build the views and then
        /// call SetBinding.
        /// </summary>
        protected override void AddComponent(jsonComponent field, object parent, object format, int index = -1)
        {
        }
    }
}
