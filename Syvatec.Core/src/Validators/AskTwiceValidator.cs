/*
 * Checks that a field and its confirmation copy, stored under the same name with a "_twice"
 * suffix, hold equal values, unless the context columns switch the check off. When the first value
 * implements IComparable, the two values are compared with CompareTo; otherwise they are compared
 * with the != operator on the two objects.
 */
using System;
using System.Collections.Generic;
using Syvatec.Core.Interfaces;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Validators
{
    public class AskTwiceValidator : IValidator
    {
        public string Name { get; private set; }
        public List<string> Context { get; private set; }
        public int Priority { get { return 4; } }

        /// <summary>
        /// Message reported on a mismatch. The constructor replaces a null or empty value with a
        /// default, so it is never empty afterwards.
        /// </summary>
        private string _error;

        public AskTwiceValidator(string name, string error, List<string> context)
        {
            this.Name = name;
            this.Context = context;
                        
            this._error = error;

            if (string.IsNullOrEmpty(this._error))
            {
                _error = "Confirm error!";
            }
        }

        public bool Validate(DynamicObject values, out string error)
        {            
            //check context
            error = string.Empty;

            // A context entry named "disabled" or "hidden", or a context column whose value is
            // false, makes the field pass without comparing. A column with a null value is ignored
            // and the loop goes on; a non-null value must be a bool.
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

            var one = values[this.Name];
            var other = values[$"{this.Name}_twice"];
                        
            if (one == null && other == null)
            {
                return true;
            }
            
            // Exactly one side missing counts as a mismatch. Since _error is never empty, the
            // return here is false.
            if ((one == null && other != null) || (one != null && other == null))
            {
                error = this._error;
                return error == string.Empty;                
            }

            if (one is IComparable)
            {
                if ((one as IComparable).CompareTo(other) != 0)
                {
                    error = this._error;
                }
                return error == string.Empty;
            }

            if (one != other)
            {
                error = this._error;
            }
            return error == string.Empty;
        }
    }
}
