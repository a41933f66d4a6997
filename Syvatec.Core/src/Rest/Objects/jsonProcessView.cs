/*
 * Holds the result of a processed view: its definition, the record rows, two counts, a formatted
 * flag and a BufferGUID that JsonIgnore keeps out of the JSON. It cannot be read as a single value
 * or a typed array; both readers throw NotSupportedException. Clone deep-copies the records and
 * the view but not BufferGUID, so a copy starts with no buffer.
 */
using Newtonsoft.Json;
using System;
using Syvatec.Core.Kernel;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Rest.Objects
{
    public class jsonProcessView : IRestData, IDisposable, ICloneable
    {
        private bool disposed;

        public jsonView view { get; set; }

        public DynamicObject[] records { get; set; }

        public int recordcount { get; set; }

        /// <summary>
        /// Starts at -1 until set.
        /// </summary>
        public int totalrecord { get; set; } = -1;

        public bool formatted { get; set; }

        [JsonIgnore]
        public string BufferGUID { get; set; } = null;

        public T[] ToArray<T>()
        {
            throw new NotSupportedException();
        }

        public T ToValue<T>()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Clears the buffer id and sets recordcount to -2. Clone copies that count along with the
        /// rest.
        /// </summary>
        public void InvalidateBuffer()
        {
            BufferGUID = null;
            recordcount = -2;
        }

        #region IDisposable Support
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    view?.Dispose();

                    if (records != null)
                        DisposeClass.Dispose(records);
                }

                view = null;
                records = null;

                disposed = true;
            }
        }

        public new void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// view.Clone() is called without a null check, so cloning with no view set throws
        /// NullReferenceException.
        /// </summary>
        public object Clone()
        {
            jsonProcessView json = new jsonProcessView()
            {
                recordcount = recordcount,
                totalrecord = totalrecord,
                formatted = formatted,
                records = (DynamicObject[])krnlHelper.CloneArray(records),
                view = (jsonView)view.Clone()
            };

            return json;
        }

        ~jsonProcessView()
        {
            Dispose(false);
        }
    }
}
