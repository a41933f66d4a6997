/*
 * Holds one response payload that pairs a view description with an array of board records, a
 * record count and a formatted flag. Disposing releases the view and records once and clears both
 * references. ToArray and ToValue throw NotSupportedException, so callers read the typed
 * properties instead.
 */
using System;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.Rest.Objects;

namespace Syvatec.Core.WebSocket.Objects
{
    public class jsonProcessView_Board : IRestData
    {
        public jsonView view { get; set; }
        public jsonWsBoard[] records { get; set; }        
        public int recordcount { get; set; }        
        public bool formatted { get; set; }
         

        private bool disposed = false;

        protected void Dispose(bool disposing)
        {
            // The flag makes a second Dispose call do nothing.
            if (!this.disposed)
            {
                // From the finalizer disposing is false, so the view and records are only dropped,
                // not disposed, since they may already be finalized.
                if (disposing)
                {
                    view?.Dispose();
                    if (records != null) DisposeClass.Dispose(records);
                }

                view = null;
                records = null;

                disposed = true;
            }


        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        ~jsonProcessView_Board()
        {
            this.Dispose(false);
        }

        public T[] ToArray<T>()
        {
            throw new NotSupportedException();
        }

        public T ToValue<T>()
        {
            throw new NotSupportedException();
        }
    }
}
