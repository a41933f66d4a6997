/*
 * Carries an application's name, title, menu and namespace as read from JSON. The IRestData
 * conversion methods are not implemented and throw. Disposal only clears the four strings, because
 * the class owns no disposable members.
 */
using Newtonsoft.Json;
using System;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Rest.Objects
{
    [JsonObject("application")]
    public class jsonApplication : IRestData
    {
        #region Local Variables
        bool disposed;
        #endregion

        #region IRestData
        public string name { get; set; }
        public string title { get; set; }
        public string menu { get; set; }
        /// <summary>
        /// "namespace" is a C# keyword, so the property is named _namespace and mapped back to the
        /// JSON key "namespace" here.
        /// </summary>
        [JsonProperty("namespace")]
        public string _namespace { get; set; }
        /// <summary>
        /// Any call to ToArray or ToValue throws NotImplementedException.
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

        /// <summary>
        /// The disposing flag is not consulted: both the explicit and the finalizer paths just null
        /// the strings.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                name = null;
                title = null;
                menu = null;
                _namespace = null;
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~jsonApplication()
        {
            Dispose(false);
        }
        #endregion
    }
}
