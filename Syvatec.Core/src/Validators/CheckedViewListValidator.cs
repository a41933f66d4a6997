/*
 * Group validator that never rejects input: once the context columns allow it, it asks the
 * supplied list to refresh its selected objects and then reports success.
 */
using System.Collections.Generic;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Rest.Objects;
using Syvatec.Core.ViewModels;
using Syvatec.Core.Validators;
using Syvatec.Core.Filters;

namespace Syvatec.Core.Validators
{    
    public class CheckedViewListValidator : IGroupValidator
    {
        public string Name { get; private set; }
        public SyvatecFilter<bool> Filter { get; private set; }
        public List<string> Context { get; private set; }
        public int Priority { get { return 11; } }
        
        IRefreshSelectedObjects _list;

        public CheckedViewListValidator(string name, IRefreshSelectedObjects list, List<string> context)
        {
            this.Name = name;
            this.Context = context;

            _list = list;
        }
        
        public bool Validate(DynamicObject values, out string error)
        {
            error = string.Empty;

            //check context
            foreach (var col in this.Context)
            {
                // An entry named "disabled" or "hidden", or a context column holding false,
                // returns early, so the list is not refreshed. A column value that is not null
                // must be a bool.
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
            
            // The refresh is the only effect, and the result is true whatever the list holds.
            this._list.RefreshSelectedObjects(true);
            
            return true;
        }
    }
}
