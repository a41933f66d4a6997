/*
 * Holds one filter value as an object, set from a string by the constructor or Init, and drops it
 * on disposal. The classification and clone members in the partial declaration all read this same
 * Value.
 */
using System.Collections.Generic;
using Syvatec.Core.Rest.Interfaces;

namespace Syvatec.Core.Filters
{
    public partial class SyvatecFilter : IRestSyvatecFilter
    {
        #region Enumeration

        public enum ESyvatecFilterType { value, filter, reference}

        #endregion

        #region Property

        public object Value { get; set; }

        #endregion
        
        #region Constructors

        public SyvatecFilter() { }
        /// <summary>
        /// The argument is cast with as string, so passing any object that is not a string leaves
        /// Value null.
        /// </summary>
        public SyvatecFilter(object value_string)
        {
            Init(value_string as string);
        }
        public void Init(string value_string)
        {
            Value = value_string;
        }

        public List<string> Dependencies
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        public void Init(IDictionary<string, object> viewModel)
        {
            throw new System.NotImplementedException();
        }

        #endregion

        #region Dispose

        bool disposed = false;
        /// <summary>
        /// The disposed flag makes repeated calls do nothing; Value is cleared whether the call
        /// comes from Dispose or from the finalizer.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                Value = null;
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization after a full dispose keeps the finalizer from running the
            // same cleanup a second time.
            System.GC.SuppressFinalize(this);
        }

        ~SyvatecFilter()
        {
            Dispose(false);
        }
        #endregion
    }
}
