/*
 * Carries the current environment name and the list of environment names from a REST reply. The
 * IRestData conversion methods throw NotImplementedException. Disposal clears both members.
 */
using Newtonsoft.Json;
using System;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Rest.Objects
{
    [JsonObject("environment")]
    public class jsonEnvironment : IRestData
    {
        #region Local Variables
        bool disposed;
        #endregion

        #region IRestData
        public string envName { get; set; }
        public string[] envList { get; set; }
        /// <summary>
        /// Both conversions throw NotImplementedException.
        /// </summary>
        public T[] ToArray<T>()
        {
            throw new NotImplementedException();
        }

        public T ToValue<T>()
        {
            throw new NotImplementedException();
        }
        #endregion

        #region DisposeClass

        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // The list goes to DisposeClass.Dispose only on an explicit Dispose. The finalizer
                // path just drops the references.
                if (disposing)
                {
                    DisposeClass.Dispose(envList);
                }
                envName = null;
                envList = null;
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~jsonEnvironment()
        {
            Dispose(false);
        }
        #endregion
    }
}
