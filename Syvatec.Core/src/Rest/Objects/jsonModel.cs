/*
 * Describes a named model as a set of named definitions, each giving a primitive type and an
 * objectmodel string. Both classes drop their references on dispose. jsonModel also clears its
 * definitions when disposed explicitly, without disposing the individual definitions.
 */
using System;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Syvatec.Core.Rest.Converters;
using Syvatec.Core.Rest.Interfaces;

namespace Syvatec.Core.Rest.Objects
{
    [JsonObject("model")]
    public class jsonModel : IDictionaryByName
    {
        private bool disposed;

        public string Name { get; set; }

        [JsonConverter(typeof(DictionaryByNameConverter<jsonModeldef>))]
        public ConcurrentDictionary<string, jsonModeldef> definitions { get; set; }

        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    definitions?.Clear();
                }
                Name = null;
                definitions = null;
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~jsonModel()
        {
            Dispose(false);
        }
    }

    public class jsonModeldef : IDictionaryByName
    {
        private bool disposed;

        public string Name { get; set; }

        /// <summary>
        /// StringEnumConverter reads and writes the enum by member name rather than by number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public jsonModelviewProp.EModelviewPropPrimitive primitive { get; set; }

        public string objectmodel { get; set; }

        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                Name = null;
                objectmodel = null;
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~jsonModeldef()
        {
            Dispose(false);
        }
    }
}
