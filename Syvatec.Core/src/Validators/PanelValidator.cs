/*
 * Group validator for a panel, which fails when any of its contained fields currently holds an
 * error text. It skips validation under the same context rules as the other validators. It also
 * exposes the latest outcome through IsValid.
 */
using System.Collections.Generic;
using System.Linq;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Services;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Validators
{
    public class PanelValidator:IGroupValidator
    {
        public string Name { get; private set; }
        public List<string> Context {get;private set;}

        public int Priority
        {
            get
            {
                return 20;
            }
        }

        private List<string> _contents=new List<string>();

        public PanelValidator(string name, List<string>contents, List<string> context)
        {
            Name=name;
            Context=context;
            // Stores error keys rather than field names, so a field "age" is checked through the
            // value under "age_error".
            _contents.AddRange(contents.Select(i=>string.Format("{0}_error",i)));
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
            
            // IsValid is only reassigned past the context check, so a skipped run leaves the
            // previous result in place.
            IsValid=true;
            foreach (var i in _contents)
            {
                // A missing key, a null, an empty string or a non-string value all count as no
                // error; the first non-empty error text ends the scan.
                if (values.ContainsKey(i) && !string.IsNullOrEmpty(values[i] as string))
                {
                    IsValid=false;
                    break;
                }
            }
            error=IsValid?string.Empty:"*";
            return IsValid;
        }

        public bool IsValid
        {get;set;}
    }
}
