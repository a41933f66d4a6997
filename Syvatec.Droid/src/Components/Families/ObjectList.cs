/*
 * Wires a ListViewEx built for a JSON list component to the current view model's value store.
 * SetBinding first works out the label and the binding names. A dynamic list binds the whole
 * object to Target, and any other list binds ItemsSource. It then adds bindings for the
 * highlighted, checked and selected items and for errors, and registers list validators. Finally
 * it marks an ExpansionPanelView as required when that applies and keeps the component for saved
 * state.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Syvatec.Core.Filters;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.Validators;
using Syvatec.Droid.Interfaces;
using Syvatec.Droid.MaterialDesign.ExpansionPanel;
using IValidator = Syvatec.Core.Interfaces.IValidator;

namespace Syvatec.Droid.Components.Families
{
    public class ObjectList : ComponentBase
    {
        /// <summary>
        /// Index 0 or 1 marks the two halves of a From/To range: the suffix ":0" or ":1" goes on
        /// every binding name, and the label becomes the From or To text. Any other index keeps the
        /// title and adds no suffix. For BindingSource "amount" and index 1, source becomes
        /// "amount:1".
        /// </summary>
        protected void SetBinding(jsonComponent field, View layout, TextInputLayoutEx layout_text, View component, int index, IContents panel)
        {
            // The calls below use listView without a null check, so component must be a
            // ListViewEx.
            var listView = component as ListViewEx;

            var indexText = string.Empty;
            var label = field.title?.ToString() ?? string.Empty;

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
                layout_text.Hint = _style != null && !_style.showlabel ? string.Empty : label;

            var validationContext = panel?.ValidationContext;
            // When there is no panel or the panel has no context, validation starts from an empty
            // list.
            if (validationContext == null)
                validationContext = new List<string>();
            var context = validationContext;
            // The field's own binding parameters are added to the panel's entries.
            if (indexText == string.Empty)
                context = context.Concat(BindingParameters(field, layout)).ToList();

            var source = $"{field.BindingSource}{indexText}";

            var jsonObjectList = field as jsonObjectList;
            if (jsonObjectList != null && jsonObjectList.dynamic.HasValue && jsonObjectList.dynamic.Value)
            {
                // A list validator is added only when pagesize is -1, and it checks the ".records"
                // member of the bound object. The "_records" pointer below exposes that same
                // member to the list's ItemsSource.
                if (jsonObjectList.pagesize == -1)
                    _vm.Current.Value.AddValidator(field.name, indexText, new ListValidator(field.name, source + ".records", context));

                _vm.Current.AddBind(source, listView, EBindingProperties.Target);
                listView.DirectBind(EBindingProperties.Target, _vm.Current.Value[source], false);
                listView.SetBind(EBindingProperties.Target, source);

                if (jsonObjectList.pagesize == -1)
                {
                    _vm.Current.Value.AddPointerOf(source + "_records", source + ".records", jsonModelviewProp.EModelviewPropPrimitive.sub, null, null);
                    _vm.Current.AddBind(source + "_records", listView, EBindingProperties.ItemsSource);
                }
            }
            else
            {
                // Static lists validate and display the bound value itself.
                _vm.Current.Value.AddValidator(field.name, indexText, new ListValidator(field.name, source, context));
                _vm.Current.AddBind(source, listView, EBindingProperties.ItemsSource);
                listView.DirectBind(EBindingProperties.ItemsSource, _vm.Current.Value[source], false);
                listView.SetBind(EBindingProperties.ItemsSource, source);
            }

            // Último registro de lista dinámica
            if (!string.IsNullOrEmpty(jsonObjectList?.lastrecord))
            {
                // Drops the first character of lastrecord and uses the rest as the key. Only a
                // bind name is set here, with no AddBind or DirectBind.
                var item = jsonObjectList.lastrecord.Substring(1);
                listView.SetBind(EBindingProperties.NativeHighlightedItem, item);
            }

            // Item checkeado
            if (!string.IsNullOrEmpty(jsonObjectList?._checked))
            {
                var item = jsonObjectList._checked.Substring(1);
                _vm.Current.AddBind(item, listView, EBindingProperties.CheckedObject);
                listView.DirectBind(EBindingProperties.CheckedObject, _vm.Current.Value[item], false);
                listView.SetBind(EBindingProperties.CheckedObject, item);
            }

            // Errores
            var error_source = $"{field.name}_error{indexText}";
            // Error keys use the field name, not BindingSource, e.g. "qty_error:0".
            _vm.Current.AddBind(error_source, listView, EBindingProperties.Validators);

            // Selección
            var selected_source = jsonObjectList?.selected?.Substring(1) ?? $"{field.BindingSource}_selected{indexText}";
            // An explicit selected reference loses its first character. Otherwise the key is
            // BindingSource plus "_selected" and the suffix, e.g. "customer_selected:0".
            _vm.Current.AddBind(selected_source, listView, EBindingProperties.SelectedObject);
            listView.DirectBind(EBindingProperties.SelectedObject, _vm.Current.Value[selected_source], false);
            listView.SetBind(EBindingProperties.SelectedObject, selected_source);

            // Obligatoriedad
            if (field.enabled == null || field.enabled.IsFilter || field.enabled.IsReference || !field.enabled.IsFalse)
            {
                // A field counts as enabled when enabled is null, a filter, a reference or not
                // false, and mandatory is tested the same way. Its clone against the current value
                // store goes to the validator.
                if (field.mandatory != null && (field.mandatory.IsFilter || field.mandatory.IsReference || !field.mandatory.IsFalse))
                {
                    _vm.Current.Value.AddValidator(field.name, indexText, new ListRequiredValidator(field.name, SyvatecFilter<bool>.Clone(field.mandatory, _vm.Current.Value), context, listView.ListType));

                    var expansible = panel as ExpansionPanelView;
                    if (expansible != null)
                        expansible.IsRequired = true;
                }
            }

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
