/*
 * Group validator that passes or fails a list as a whole, based on the validity flags of its rows.
 */
using System.Collections.Generic;
using System.Linq;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Services;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Validators
{
    public class ListValidator:IGroupValidator
    {
        public string Name { get; private set; }
        public List<string> Context {get;private set;}
        private string _items_source;

        public int Priority
        {
            get
            {
                return 10;
            }
        }

        public ListValidator(string name, string items_source,  List<string> context)
        {
            Name=name;
            _items_source=items_source;
            Context=context;
        }

        public bool Validate(DynamicObject values, out string error)
        {
            error=string.Empty;
            // Any short-circuits at the first context entry that is "disabled" or "hidden", or
            // that names a value holding false, and the list is then treated as valid.
            if ((from c in Context                                            
                    where (c == "disabled" || c == "hidden" || (values[c]!=null && !(bool)values[c])) //skip validation for (re)hidden, disabled or items depending on hidden/disabled items
                    select c).Any()) //this is to short cut LINQ and avoid evaluate every rule_state
            {
                return true; 
            } 

            // The items_source key must hold an array of DynamicObject rows; a missing value, a
            // null value or any other type counts as valid.
            var d = values[_items_source] as Syvatec.Core.ViewModels.DynamicObject[];
            if (d == null)
            {
                return true;
            }
            bool b = true;
            foreach (var dd in d)
            {
                // Only an explicit false in a row's "_isvalid" fails the list; rows with no flag
                // or a null flag pass.
                if (dd.ContainsKey("_isvalid") && dd["_isvalid"] != null && !(bool)dd["_isvalid"])
                {
                    b = false;
                    break;
                }
            }
            d = null;
            // On failure the error is just the "*" marker, not a message.
            error=b?string.Empty:"*";
            return b;
        }
    }
}
