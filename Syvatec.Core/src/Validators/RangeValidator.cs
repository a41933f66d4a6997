/*
 * Checks that a single named value lies between an inclusive minimum and maximum, for times, dates
 * or numbers. It first converts the value to the minimum's type. It then returns an error message
 * worded for that kind of value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Services;
using Syvatec.Core.Services.DataStore;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Validators
{
    public class RangeValidator:IValidator
    {
        public string Name { get; private set; }
        public List<string> Context {get;private set;}

        public int Priority
        {
            get
            {
                return 3;
            }
        }
        private IComparable _minValue;    
        private IComparable _maxValue; 

        public RangeValidator(string name, IComparable minValue, IComparable maxValue,List<string> context)
        {
            Name=name;   
            Context=context;
            _minValue=minValue;
            _maxValue=maxValue;

        }
        public bool Validate(DynamicObject values, out string error)
        {  
            error=string.Empty;
            if ((from c in Context                                            
                    where (c == "disabled" || c == "hidden" || (values[c]!=null && !(bool)values[c])) //skip validation for (re)hidden, disabled or items depending on hidden/disabled items
                    select c).Any()) //this is to short cut LINQ and avoid evaluate every rule_state
            {
                return true; 
            } 
            // The value is looked up under the validator's own Name, so the name must match the
            // field key.
            var v=values[Name];
            if (v==null)
            {
                return true;
            }
            // Conversion is driven by the minimum's type, so a string "12" against an int minimum
            // becomes the int 12 using invariant culture, and a value that cannot be converted
            // makes ChangeType throw.
            if (v.GetType()!=_minValue.GetType())
            {
                v=Convert.ChangeType(v,_minValue.GetType(),CultureInfo.InvariantCulture);
            }
            // All three branches apply the same two checks and differ only in the wording of the
            // message.
            if (v is Time)
            {
                // Both bounds are inclusive: with a minimum of 1 and a maximum of 10, the values 1
                // and 10 pass, while 12 fails the maximum check and gives "Please enter a number
                // between 1 and 10".
                if (_minValue.CompareTo(v)>0)
                {
                    error=string.Format("Please enter a time between {0} and {1}",_minValue,_maxValue);
                }
                if (_maxValue.CompareTo(v)<0)
                {
                    error=string.Format("Please enter a time between {0} and {1}",_minValue,_maxValue);
                }          
            }
            else if (v is DateTime)
            {
                if (_minValue.CompareTo(v)>0)
                {
                    error=string.Format("Please enter a date between {0} and {1}",_minValue,_maxValue);
                }
                if (_maxValue.CompareTo(v)<0)
                {
                    error=string.Format("Please enter a date between {0} and {1}",_minValue,_maxValue);
                }  

            }
            else 
            {
                if (_minValue.CompareTo(v)>0)
                {
                    error=string.Format("Please enter a number between {0} and {1}",_minValue,_maxValue);
                }
                if (_maxValue.CompareTo(v)<0)
                {
                    error=string.Format("Please enter a number between {0} and {1}",_minValue,_maxValue);
                }        
            }

            // Validity is read from the error text, so any bound check that set a message makes
            // the result false.
            return error==string.Empty;
        }
    }
}
