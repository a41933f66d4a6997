/*
 * Two history row types built on a shared base from a jsonHistoryDefault: object rows carry no old
 * or new value and are hidden, while property rows hold settable old and new strings and are
 * shown.
 */
using Newtonsoft.Json;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Rest.Objects
{
    public class jsonHistoryObject : jsonHistoryBaseClass
    {
        public jsonHistoryObject(jsonHistoryDefault defaultHistory) : base(defaultHistory) { }

        /// <summary>
        /// This has no setter and always returns null, so anything reading an object row gets no
        /// value.
        /// </summary>
        public string oldValue
        {
            get
            {
                return null;
            }
        }

        public string newValue
        {
            get
            {
                return null;
            }
        }

        public bool VisibleValue
        {
            get
            {
                return false;
            }
        }
    }

    public class jsonHistoryProperty : jsonHistoryBaseClass
    {
        public jsonHistoryProperty(jsonHistoryDefault defaultHistory) : base(defaultHistory) { }
        public string oldValue { get; set; }
        public string newValue { get; set; }

        public bool VisibleValue
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Both strings are cleared only on an explicit dispose, and the base cleanup always runs
        /// afterward.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                oldValue = null;
                newValue = null;
            } 
            base.Dispose(disposing);
        }
    }
}
