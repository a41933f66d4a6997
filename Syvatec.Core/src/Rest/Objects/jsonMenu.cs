/*
 * Holds one node of a menu tree read from JSON, with child nodes in items. Disposal is
 * deterministic when called explicitly and reference-dropping only when reached from the
 * finalizer, and the IRestData value conversions are not supported.
 */
using System;
using Newtonsoft.Json;
using Syvatec.Core.Rest.Interfaces;

namespace Syvatec.Core.Rest.Objects
{
    /// <summary>
    /// Menu node. items nest recursively, and an explicit Dispose walks the whole tree through
    /// DisposeClass.
    /// </summary>
    [JsonObject("menu")]
    public class jsonMenu : IRestData
    {
        private bool disposed;

        public string name { get; set; }

        public string title { get; set; }

        public string datas { get; set; }

        public string type { get; set; }

        public jsonMenu[] items { get; set; }

        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // Children are disposed only on the explicit path, because on the finalizer path
                // they may already have been finalized.
                if (disposing)
                {
                    if (items != null)
                        DisposeClass.Dispose(items);
                }
                // References are nulled on both paths, and the flag makes later calls no-ops.
                name = null;
                title = null;
                datas = null;
                type = null;
                items = null;
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~jsonMenu()
        {
            Dispose(false);
        }

        /// <summary>
        /// Callers holding this as IRestData get NotSupportedException from either conversion.
        /// </summary>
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
