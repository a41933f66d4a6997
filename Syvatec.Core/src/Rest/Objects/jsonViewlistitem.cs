/*
 * Describes one item of a view list as JSON, serialized under the object name "viewlistitem", with
 * its enum-typed settings written as member names through StringEnumConverter. BindingSource gives
 * the source field name from bind, and falls back to name. An explicit Dispose first disposes the
 * four SyvatecFilter properties this item holds. On that path and from the finalizer, every
 * reference property is then set to null, once, guarded by a flag.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Syvatec.Core.Filters;

namespace Syvatec.Core.Rest.Objects
{
    [JsonObject("viewlistitem")]
    public class jsonViewlistitem : IDisposable
    {
        #region enums

        public enum EViewLIstItemType
        {
            data,
            formula,
            image,
            avatar
        }

        public enum EViewLIstItemPivotDataType
        {
            xdimension,
            ydimension,
            measure
        }
        /// <summary>
        /// These enums are serialized as names, so renaming a member such as avarage changes the
        /// JSON text, and existing payloads would no longer match it.
        /// </summary>
        public enum EViewLIstItemTotalFunction
        {
            count,
            sum,
            min,
            max,
            avarage,
            custom
        }
        #endregion

        #region Properties


        public string name { get; set; }

        public string bind { get; set; }

        public SyvatecFilter title { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public EViewLIstItemType type { get; set; }

        public string property { get; set; }

        public bool wordwrap { get; set; }

        public bool sortable { get; set; }

        public bool resizable { get; set; }

        public bool draggable { get; set; }

        public SyvatecFilter visible { get; set; }

        public SyvatecFilter function { get; set; }

        public SyvatecFilter style { get; set; }

        public string formatref { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public EViewLIstItemPivotDataType pivotdatatype { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public EViewLIstItemTotalFunction totalfunction { get; set; }

        public string customtotalfunction { get; set; }

        public string formula { get; set; }


        public string formularesulttype { get; set; }

        public bool tooltip { get; set; }


        /// <summary>
        /// Έλεγχος αν τα width των columns είναι σε πίξελ ή σε αναλογία.
        /// </summary>
        public string width { get; set; }


        // Διαστάσεις εικόνας στην οθόνη του Desktop.
        public string imagewidth { get; set; }
        
        public string imageheight { get; set; }


        /// <summary>
        /// With no JsonProperty attribute, this is read and written under the JSON key "_fixed".
        /// </summary>
        public bool _fixed { get; set; }

        public bool locked { get; set; }

        public string mobileref { get; set; }
        #endregion

        #region ViewlistItem

        /// <summary>
        /// Το όνομα του source field που δένει στο εκάστοτε column. Το εξάγουμε από το bind.
        /// </summary>
        [JsonIgnore]
        public string BindingSource
        {
            get
            {
                // Drops the first character of bind. A bind of "#Amount" gives "Amount", a
                // one-character bind gives an empty string, and a null or empty bind returns name
                // unchanged.
                return string.IsNullOrEmpty(bind) ? name : bind.Substring(1);
            }
        }

        #endregion


        #region Disposal

        bool disposed = false;

        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // The filters are disposed only on the explicit path. When called from the
                // finalizer, they may already have been finalized, so they are only dropped.
                if (disposing)
                {
                    if (title != null)
                    {
                        title.Dispose();
                    }
                    if (visible != null)
                    {
                        visible.Dispose();
                    }
                    if (function != null)
                    {
                        function.Dispose();
                    }
                    if (style != null)
                    {
                        style.Dispose();
                    }
                 }
                // Nulling runs on both paths, so a disposed item reports null for these
                // properties, and BindingSource then returns null.
                name = null;
                bind = null;
                title = null;
                property = null;
                visible = null;
                function = null;
                style = null;
                formatref = null;
                customtotalfunction = null;
                formula = null;
                formularesulttype = null;
                width = null;
                imagewidth = null;
                imageheight = null;
                mobileref = null;
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Stops the finalizer from repeating Dispose(false) after the filters were already
            // released.
            GC.SuppressFinalize(this);
        }

        ~jsonViewlistitem()
        {
            Dispose(false);
        }

        #endregion

    }
}
