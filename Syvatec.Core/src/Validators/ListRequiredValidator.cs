/*
 * Required-check for a list field: the public Validate wraps a private bool check and turns a
 * failure into the error text "Required". The check is skipped when a context column disables it
 * or the filter converts to false. Otherwise a missing value, an empty array, or a multi-select
 * list with no item checked fails.
 */
using Syvatec.Core.Interfaces;
using Syvatec.Core.ViewModels;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.Validators;
using Syvatec.Core.Filters;
using System;
using System.Collections.Generic;
using System.Linq;
using static Syvatec.Core.Rest.Objects.jsonObjectList;

namespace Syvatec.Core.Validators
{    
    public class ListRequiredValidator : IGroupValidator
    {
        public string Name { get; private set; }
        public SyvatecFilter<bool> Filter { get; private set; }
        public List<string> Context { get; private set; }
        public int Priority { get { return 12; } }

        /// <summary>
        /// Selector mode. For OnlyOne lists a non-empty array passes without looking at check
        /// flags.
        /// </summary>
        EObjectSelectorType _type;
        public ListRequiredValidator(string name, SyvatecFilter<bool> filter, List<string> context, EObjectSelectorType type)
        {
            this.Name = name;
            this.Filter = filter;
            this.Context = context;
            this._type = type;
        }
        
        private bool Validate(DynamicObject values)
        {            
            //check context
            foreach (var col in this.Context)
            {
                if (col == "disabled" || col == "hidden")
                {
                    return true;
                }
                if (values[col] != null)
                {
                    if (!((bool)values[col]))
                    {
                        return true;
                    }
                }

            }
                        
            if (!(bool)this.Filter)
            {
                return true;
            }

            if (values[this.Name] == null)
            {
                return false;
            }

            if (values[this.Name] is DynamicObject[])
            {
                var list = (values[this.Name] as DynamicObject[]);
                
                if (list.Length == 0)
                {
                    return false;
                }

                // For multi-select lists the "_ischecked" flag is used only when the first item
                // has that key, and then every item must carry a bool under it. Example: flags
                // true, false, false give a count of 1, so the list passes; all false fails.
                if (this._type != EObjectSelectorType.OnlyOne)
                {
                    if (list[0].ContainsKey("_ischecked"))
                    {
                        return list.Cast<DynamicObject>().Where((i) => (bool)i["_ischecked"]).Count() > 0;
                    }
                }
                return true;
            }
            // Plain object arrays pass when they have at least one element, and any other non-null
            // value passes.
            if (values[this.Name] is object[])
            {
                return (values[this.Name] as object[]).Length != 0;
            }

            return true;

        }

        public bool Validate(DynamicObject values, out string error)
        {
            error = string.Empty;            
            var result = this.Validate(values);

            if (!result)
            {
                error = string.Format("Required", this.Name);
            }
            return result;
        }
    }
}
