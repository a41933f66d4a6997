/*
 * Single-object selector that View always hands to the view's Autocomplete method, carrying a data
 * source reference, data, paging and invalidation callbacks, and searchable fields. Clone runs
 * jsonSearchable.Clone first, then fills null or empty strings and a pagesize still at -1 from the
 * template. The template's searchable fields are borrowed by reference and flagged, so Dispose
 * leaves that array for the template to free.
 */
using MvvmCross;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Filters;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Rest.Objects
{
    [JsonObject("objectSelector")]
    public class jsonObjectSelector : jsonSearchable
    {
        public string itemssourceref { get; set; }
        public string onneeddata { get; set; }
        public string invalidate { get; set; }
        public jsonSearchableField[] searchablefields { get; set; }
        public string onadvancedsearch { get; set; }

        public int pagesize { get; set; } = -1;

        public string temppages { get; set; }
        public string onneednewpage { get; set; }

        public override void View(IDynamicView view, object parent, object format)
        {
            switch (component)
            {
                default:
                    view.Autocomplete(this, parent, format);
                    break;
            }
        }

        public void Clone(jsonObjectSelector other)
        {
            base.Clone(other);

            if (string.IsNullOrEmpty(temppages))
                temppages = other.temppages;
            if (string.IsNullOrEmpty(onneednewpage))
                onneednewpage = other.onneednewpage;
            // -1 marks an unset page size; a template with 100 gives 100, and a local 20 is kept.
            if (pagesize==-1)
                pagesize = other.pagesize;
            if (string.IsNullOrEmpty(itemssourceref))
                itemssourceref = other.itemssourceref;
            if (string.IsNullOrEmpty(onneeddata))
                onneeddata = other.onneeddata;
            if (string.IsNullOrEmpty(invalidate))
                invalidate = other.invalidate;
            // Replaces the local array in every case, with null when the template has none.
            searchablefields = other.searchablefields;
            // The flag follows the array now held, so a selector holding the template's array
            // never frees it.
            sharedFields = searchablefields != null;
        }

        private bool sharedFields = false;

        private bool disposed = false;

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // An array shared with the template is left for the template to dispose.
                    if (!sharedFields)
                        searchablefields?.Dispose();
                }

                itemssourceref = null;
                onneeddata = null;
                searchablefields = null;
                onadvancedsearch = null;

                disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
