/*
 * Multi-selection list extending jsonObjectList with a data source reference, data and
 * invalidation callbacks, and searchable fields. View picks the control from component and, for
 * "checklistgrid", from the inherited pagesize. Clone runs jsonObjectList.Clone first, then fills
 * empty strings from the template and takes the template's searchable fields by reference; Dispose
 * leaves those to the template before jsonObjectList.Dispose clears the inherited state.
 */
using MvvmCross;
using Newtonsoft.Json;
using Syvatec.Core.Filters;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.Interfaces;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Rest.Objects
{
    [JsonObject("multiObjectSelector")]
    public class jsonMultiObjectSelector : jsonObjectList
    {
        public string itemssourceref { get; set; }
        public string onneeddata { get; set; }
        public string invalidate { get; set; }
        public jsonSearchableField[] searchablefields { get; set; }
        public string onadvancedsearch { get; set; }

        public override void View(IDynamicView view, object parent, object format)
        {
            switch (component)
            {
                case "checklistgrid":
                    // A pagesize still at its -1 default gives a checked list; any other value,
                    // such as 100, gives a combo list.
                    if (pagesize==-1)
                        view.CheckedListView(this, parent, format);
                    else
                        view.ComboListView(this, parent, format);
                    break;
                case "multiselectcombo":
                    view.MultiAutocomplete(this, parent, format);
                    break;
                default:
                    view.ComboListView(this, parent, format);
                    break;
            }
        }

        public void Clone(jsonMultiObjectSelector other)
        {
            base.Clone(other);

            if (string.IsNullOrEmpty(itemssourceref))
                itemssourceref = other.itemssourceref;
            if (string.IsNullOrEmpty(onneeddata))
                onneeddata = other.onneeddata;
            if (string.IsNullOrEmpty(invalidate))
                invalidate = other.invalidate;
            // Taken from the template unconditionally, replacing any local array, with null when
            // the template has none.
            searchablefields = other.searchablefields;
            // Because the assignment above always replaces the array, the flag is true whenever a
            // non-null array is held after Clone.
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
