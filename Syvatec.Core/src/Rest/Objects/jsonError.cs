/*
 * Error payload holding a numeric code and a message, with the usual dispose pattern.
 */
using Newtonsoft.Json;
using System;

namespace Syvatec.Core.Rest.Objects
{
    [JsonObject("error")]
    public class jsonError : IDisposable
    {
        #region Local Variables
        bool disposed;
        #endregion

        public int code { get; set; }
        public string message { get; set; }

        #region DisposeClass

        /// <summary>
        /// Only the message is cleared. The int code keeps its value after disposal.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                message = null;

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~jsonError()
        {
            Dispose(false);
        }
        #endregion
    }
}
