/*
 * Wraps any object so it can travel as REST data. ToValue casts it directly. ToArray keeps only
 * the elements of type T when the wrapped object is an array, and returns null otherwise. Dispose
 * also disposes the wrapped object when it is disposable.
 */
using System;
using System.Linq;
using Syvatec.Core.Rest.Interfaces;

namespace Syvatec.Core.Rest.Objects
{
    public class jsonObject : IRestData, IDisposable
    {
        private object _object;
        private bool disposed;

        public jsonObject() { }

        public jsonObject(object obj)
        {
            _object = obj;
        }

        public T ToValue<T>()
        {
            // A direct cast, so unboxing needs the exact type: a boxed long read as int throws
            // InvalidCastException. A null read as a non-nullable value type throws as well.
            return (T)_object;
        }

        public T[] ToArray<T>()
        {
            // OfType drops elements of other types and nulls. For example, object[]{1, "a", 2}
            // read as int gives {1, 2}.
            return (_object as Array)?.OfType<T>().ToArray();
        }

        #region IDisposable Support
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // The wrapped object is disposed only on an explicit call, never from the
                // finalizer.
                if (disposing && (_object is IDisposable))
                    (_object as IDisposable)?.Dispose();

                _object = null;

                disposed = true;
            }
        }

        public new void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        ~jsonObject()
        {
            Dispose(false);
        }
        #endregion
    }
}
