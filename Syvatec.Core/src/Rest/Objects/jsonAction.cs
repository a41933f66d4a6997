/*
 * Holds a deserialized action: a name and an array of statements, plus a view model that JSON
 * serialization skips. Dispose follows the standard pattern. An explicit Dispose disposes the
 * statements and the view model and then drops all references. The finalizer only drops the
 * references.
 */
using Newtonsoft.Json;
using System;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Rest.Objects
{
    [JsonObject("action")]
    public class jsonAction : IRestAction, IDictionaryByName
    {
        #region Local Variables
        /// <summary>
        /// Set once cleanup has run, so any later Dispose call, whether explicit or from the
        /// finalizer, does nothing.
        /// </summary>
        bool disposed;
        #endregion

        #region IRestAction
        public string Name { get; set; }
        public IRestStatement[] statements { get; set; }
        #endregion

        #region Dynamic View Model
        [JsonIgnore]
        public DynamicObject ViewModel { get; set; }
        #endregion

        #region DisposeClass

        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // Owned objects are disposed only on the explicit path. During finalization they
                // may already have been finalized, so they are only dereferenced.
                if (disposing)
                {
                    if (statements != null) 
                        DisposeClass.Dispose(statements);

                    ViewModel?.Dispose();
                }
                Name = null;
                statements = null;
                ViewModel = null;
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~jsonAction()
        {
            Dispose(false);
        }
        #endregion
    }
}
