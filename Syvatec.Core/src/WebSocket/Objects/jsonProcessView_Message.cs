/*
 * Carries a view, an array of websocket message records, a record count and a formatted flag as
 * IRestData, with both generic conversions throwing NotSupportedException.
 */
using System;
using Syvatec.Core.Rest;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.Rest.Objects;

namespace Syvatec.Core.WebSocket.Objects
{
    public class jsonProcessView_Message : IRestData
    {
        private bool disposed = false;

        public jsonView view { get; set; }
        public jsonWsMessage[] records { get; set; }
        public int recordcount { get; set; }
        public bool formatted { get; set; }

        public T[] ToArray<T>()
        {
            throw new NotSupportedException();
        }

        public T ToValue<T>()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Runs its body once; the view and records are disposed only on the Dispose() path, not
        /// from the finalizer, but both paths null them.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    view?.Dispose();
                    records?.Dispose();
                }
                view = null;
                records = null;
                disposed = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            // Cleanup is already done, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }

        ~jsonProcessView_Message()
        {
            Dispose(false);
        }
    }
}
