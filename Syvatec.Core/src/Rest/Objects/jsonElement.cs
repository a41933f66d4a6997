/*
 * Describes one layout element, a cell or a section, that is read from and written to JSON. It
 * holds the element's name, line, size, margins, padding, style and nested child elements, which
 * together form a tree. Dispose releases the nested elements through DisposeClass and then drops
 * the references.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using Syvatec.Core.Rest.Interfaces;

namespace Syvatec.Core.Rest.Objects
{
    [JsonObject("element")]
    public class jsonElement : IDictionaryByName, IRestInterface, IDisposable
    {
        public enum EElementType
        {
            cell,
            section
        }

        private bool disposed = false;

        /// <summary>
        /// Writes the kind as its name, "cell" or "section", under the key "type", instead of as a
        /// number.
        /// </summary>
        [JsonProperty("type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public EElementType Kind { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("line")]
        public int Line { get; set; }
        public int width { get; set; }
        public int height { get; set; }
        public int marginleft { get; set; }
        public int margintop { get; set; }
        public int marginright { get; set; }
        public int marginbottom { get; set; }
        public int paddingleft { get; set; }
        public int paddingtop { get; set; }
        public int paddingright { get; set; }
        public int paddingbottom { get; set; }
        /// <summary>
        /// Can be null, which Dispose checks before disposing the children.
        /// </summary>
        public jsonElement[] elements { get; set; }
        public string style { get; set; }

        /// <summary>
        /// When called from the finalizer, disposing is false, so nested elements are left alone
        /// and only the references are cleared.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    //dispose managed resources
                    if (elements != null) DisposeClass.Dispose(elements);
                }
                //dispose managed, and unmanaged resources
                Name = null;
                elements = null;
                style = null;

                // Note disposing has been done.
                disposed = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~jsonElement()
        {
            Dispose(false);
        }
    }
}
