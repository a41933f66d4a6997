/*
 * Carries the JSON description of a searchable field, serialized by Newtonsoft.Json under the
 * object name "searchableField". Dispose clears the four string properties once, and the finalizer
 * does the same clearing when Dispose was never called.
 */
using System;
using Newtonsoft.Json;

namespace Syvatec.Core.Rest.Objects
{
    [JsonObject("searchableField")]
    public class jsonSearchableField : IDisposable
    {
        #region Properties

        public string name { get; set; }

        public string title { get; set; }

        public string displayprops { get; set; }

        /// <summary>
        /// Διαχωρισμένα με , το όνομα των properties που αποτελούν το text που εμφανίζεται στο pickerfield.
        /// </summary>
        public string displaytextprops { get; set; }

        public bool isdefault { get; set; }

        public bool suffixfixed { get; set; }

        #endregion

        #region Disposal

        /// <summary>
        /// Guards the clearing so that repeated Dispose calls, or the finalizer after an explicit
        /// Dispose, do nothing.
        /// </summary>
        bool disposed = false;

        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                name = null;
                title = null;
                displayprops = null;
                displaytextprops = null;

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Stops the finalizer from running Dispose(false) again on an object that is already
            // cleared.
            GC.SuppressFinalize(this);
        }

        ~jsonSearchableField()
        {
            Dispose(false);
        }

        #endregion
    }
}
