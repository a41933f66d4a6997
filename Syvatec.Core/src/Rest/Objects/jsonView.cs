/*
 * Describes a view: its name plus its columns and details, each kept in a dictionary keyed by name
 * and read from JSON through DictionaryByNameConverter. Clone builds a new view and copies both
 * dictionaries through JsonHelper.Clone, and jsonProcessView.Clone relies on this method. Dispose
 * empties the dictionaries only on an explicit call, then drops every reference.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using Syvatec.Core.Rest.Converters;

namespace Syvatec.Core.Rest.Objects
{
    [JsonObject(Id = "view")]
    public class jsonView : IDisposable, ICloneable
    {
        private bool disposed;

        public string name { get; set; }

        [JsonConverter(typeof(DictionaryByNameConverter<jsonColumn>))]
        public ConcurrentDictionary<string, jsonColumn> columns { get; set; }

        [JsonConverter(typeof(DictionaryByNameConverter<jsonDetail>))]
        public ConcurrentDictionary<string, jsonDetail> details { get; set; }

        #region IDisposable Support
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // Clearing only on the explicit path avoids touching dictionaries that the
                // finalizer may already have collected.
                if (disposing)
                {
                    columns?.Clear();
                    details?.Clear();
                }

                name = null;
                columns = null;
                details = null;

                disposed = true;
            }
        }

        public new void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        #endregion

        public object Clone()
        {
            return new jsonView()
            {
                name = name,
                columns = JsonHelper.Clone(columns),
                details = JsonHelper.Clone(details)
            };
        }

        ~jsonView()
        {
            Dispose(false);
        }
    }
}
