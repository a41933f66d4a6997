/*
 * List component of object items with selection, check state, list item templates, avatar and
 * paging settings; View always hands it to the view's ListView method. Clone fills unset values
 * from a template after jsonComponent.Clone, treating null or empty strings, a null dynamic and a
 * pagesize of -1 as unset, and borrows the template's viewlistitems by reference. The sharedItems
 * flag records that borrowing so Dispose frees only items this list owns before the
 * component-level cleanup runs.
 */
using MvvmCross;
using Newtonsoft.Json;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.Interfaces;

namespace Syvatec.Core.Rest.Objects
{
    [JsonObject("objectList")]
    public class jsonObjectList : jsonComponent
    {
        public enum EObjectSelectorType
        {
            listgrid,
            checklistgrid,
            combogrid,
            OnlyOne, View, CheckedView, MultiSelector,
            /// <summary>
            /// These aliases reuse the values of View, CheckedView and MultiSelector, so they
            /// compare equal to those members and parsing either name gives the same value.
            /// </summary>
            Single = View, MultiSelect = View, Dialog = CheckedView, Multiple = MultiSelector
        }
        [JsonIgnore]
        public const int PageSize = 100;
        public string selected { get; set; }
        [JsonProperty("checked")] public string _checked { get; set; }
        public jsonViewlistitem[] viewlistitems { get; set; }
        public string format { get; set; }
        public bool checkable { get; set; }
        public bool? dynamic { get; set; }
        public string avatarimage { get; set; }
        public string avatartext { get; set; }
        /// <summary>
        /// -1 is the unset marker that Clone replaces with the template's page size.
        /// </summary>
        public int pagesize { get; set; } = -1;
        public string temppages { get; set; }
        public string onneednewpage { get; set; }

        public string lastrecord { get; set; }

        public override void View(IDynamicView view, object parent, object format)
        {
            switch (component)
            {
                default:
                    view.ListView(this, parent, format);
                    break;
            }
        }

        public void Clone(jsonObjectList other)
        {
            base.Clone(other);

            if (string.IsNullOrEmpty(temppages))
                temppages = other.temppages;
            if (string.IsNullOrEmpty(onneednewpage))
                onneednewpage = other.onneednewpage;
            // A local value of -1 takes the template's; e.g. template 50 gives 50, while a local
            // 20 stays 20.
            if (pagesize==-1)
                pagesize = other.pagesize;
            if (string.IsNullOrEmpty(selected))
                selected = other.selected;
            if (string.IsNullOrEmpty(_checked))
                _checked = other._checked;
            if (dynamic==null)
                dynamic = other.dynamic;
            if (viewlistitems==null)
            {
                viewlistitems = other.viewlistitems;
                sharedItems = viewlistitems != null;
            }
            if (string.IsNullOrEmpty(format))
                format = other.format;
            // Only null counts as unset here, so an explicit empty avatar string is kept rather
            // than replaced.
            if (avatarimage==null)
                avatarimage = other.avatarimage;
            if (avatartext==null)
                avatartext = other.avatartext;
            if (string.IsNullOrEmpty(lastrecord))
                lastrecord = other.lastrecord;
        }

        private bool sharedItems = false;

        private bool disposed = false;

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Items shared with the template after Clone are left for the template to
                    // dispose.
                    if (!sharedItems)
                        viewlistitems?.Dispose();
                }

                selected = null;
                _checked = null;
                viewlistitems = null;
                format = null;
                dynamic = null;
                avatarimage = null;
                avatartext = null;

                disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
