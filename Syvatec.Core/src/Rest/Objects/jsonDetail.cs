/*
 * Describes a detail list attached to a view or to another detail. It holds three link strings, an
 * owned-list flag, and its own columns and nested details, each keyed by name. Clone copies the
 * scalar values and passes both dictionaries to JsonHelper.Clone, so detail trees of any depth are
 * copied through the same helper. Dispose empties the dictionaries only on an explicit call, then
 * drops every reference.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using Syvatec.Core.Rest.Converters;
using Syvatec.Core.Rest.Interfaces;

namespace Syvatec.Core.Rest.Objects
{
    [JsonObject(Id = "detail")]
    public class jsonDetail : IDictionaryByName, IDisposable, ICloneable
    {
        private bool disposed;

        public string detailfields { get; set; }

        public string parentproperty { get; set; }

        public string masterfields { get; set; }

        public bool ownedlist { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// DictionaryByNameConverter&lt;jsonColumn&gt; turns the JSON into this name-keyed
        /// dictionary.
        /// </summary>
        [JsonConverter(typeof(DictionaryByNameConverter<jsonColumn>))]
        public ConcurrentDictionary<string, jsonColumn> columns { get; set; }

        /// <summary>
        /// Self-typed, so details can nest to any depth. Clone and DictionaryByNameConverter both
        /// recurse through this property.
        /// </summary>
        [JsonConverter(typeof(DictionaryByNameConverter<jsonDetail>))]
        public ConcurrentDictionary<string, jsonDetail> details { get; set; }

        #region IDisposable Support
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // Clearing happens only on an explicit Dispose. When the finalizer calls with
                // false, the dictionaries are only dereferenced, because they may already have
                // been finalized.
                if (disposing)
                {
                    columns?.Clear();
                    details?.Clear();
                }

                detailfields = null;
                parentproperty = null;
                masterfields = null;
                Name = null;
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
            return new jsonDetail()
            {
                detailfields = detailfields,
                parentproperty = parentproperty,
                masterfields = masterfields,
                ownedlist = ownedlist,
                Name = Name,
                columns = JsonHelper.Clone(columns),
                details = JsonHelper.Clone(details)
            };
        }

        ~jsonDetail()
        {
            Dispose(false);
        }
    }
}
