/*
 * Describes one column of a view: its name, a reference string, whether it is sorted, the sort
 * direction and a primitive kind. Both enum properties go to and from JSON as their member names
 * rather than numbers. Clone copies all five settable properties into a new instance, and Dispose
 * clears the two strings once.
 */
using Newtonsoft.Json;
using System;
using Syvatec.Core.Rest.Interfaces;

namespace Syvatec.Core.Rest.Objects
{
    [JsonObject(Id = "column")]
    public class jsonColumn : IDictionaryByName, IDisposable, ICloneable
    {
        private bool disposed;

        public string Name { get; set; }

        public string reference { get; set; }

        public bool sorted { get; set; }

        /// <summary>
        /// Serialized as "asc" or "desc" because of StringEnumConverter, not as 0 or 1.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public EColumnSortDirection sortdirection { get; set; }

        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public jsonModelviewProp.EModelviewPropPrimitive vb_primitive { get; set; }

        #region IDisposable Support
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                Name = null;
                reference = null;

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
        /// Every copied property is a string or an enum, so the copy shares nothing that can change
        /// under the original.
        /// </summary>
        public object Clone()
        {
            return new jsonColumn()
            {
                Name = Name,
                reference = reference,
                sorted = sorted,
                sortdirection = sortdirection,
                vb_primitive = vb_primitive
            };
        }

        public enum EColumnSortDirection
        {
            asc,
            desc
        }

        ~jsonColumn()
        {
            Dispose(false);
        }
    }
}
