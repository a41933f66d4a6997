/*
 * The top-level shape of a REST reply: a success flag, a message, a data payload, an error and an
 * envelope. Dispose disposes the error and the envelope on an explicit call and only drops the
 * references to the rest.
 */
using System;
using Syvatec.Core.Rest.Interfaces;

namespace Syvatec.Core.Rest.Objects
{
    public class jsonRootobject : IDisposable
    {
        private bool disposed;

        public bool success { get; set; }

        public string message { get; set; }

        public IRestData data { get; set; }

        public jsonError error { get; set; }

        public jsonEnvelope envelope { get; set; }

        #region IDisposable Support
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // data is released by setting it to null below but is not disposed here. Whoever
                // owns the payload handles its disposal.
                if (disposing)
                {
                    error?.Dispose();
                    envelope?.Dispose();
                }

                message = null;
                data = null;
                error = null;
                envelope = null;

                disposed = true;
            }
        }

        public new void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        ~jsonRootobject()
        {
            Dispose(false);
        }
        #endregion
    }
}
