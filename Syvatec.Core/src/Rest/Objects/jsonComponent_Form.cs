/*
 * Form component whose View always hands it to the view's Form method. Clone extends
 * jsonComponent.Clone: a missing formfields array is borrowed from the template by reference and
 * flagged as shared, while the info and readonly filters are taken through SyvatecFilter.Clone.
 * Dispose uses the flag to skip freeing borrowed fields.
 */
using Syvatec.Core.Rest.Interfaces;
using Newtonsoft.Json;
using Syvatec.Core.Interfaces;
using Syvatec.Core.ViewModels;
using Syvatec.Core.Filters;

namespace Syvatec.Core.Rest.Objects
{
    [JsonObject("component_form")]
    public class jsonComponent_Form : jsonComponent
    {
        public IRestField[] formfields { get; set; }
        public int width { get; set; }
        public SyvatecFilter info { get; set; }
        /// <summary>
        /// The JSON name is readonly, a C# keyword, hence the underscore on the property.
        /// </summary>
        [JsonProperty("readonly")]public SyvatecFilter _readonly { get; set; }
        [JsonIgnore]
        public string ViewModel { get; set; }

        public override void View(IDynamicView view, object parent, object format)
        {
            view.Form(this, parent, format);
        }

        public void Clone(jsonComponent_Form other)
        {
            base.Clone(other);

            if (formfields==null && other.formfields!=null)
            {
                formfields = other.formfields;
                formfieldsShared = true;
            }
            if (info==null && other.info!=null)
                info = SyvatecFilter.Clone(other.info);
            if (_readonly==null && other._readonly!=null)
                _readonly = SyvatecFilter.Clone(other._readonly);
        }

        private bool disposed = false;
        /// <summary>
        /// Set only when Clone borrowed the template's array; a form that brought its own fields
        /// keeps it false and disposes them.
        /// </summary>
        private bool formfieldsShared = false;

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Fields shared with a template are left for the template to dispose.
                    if (!formfieldsShared)
                        formfields?.Dispose();
                    info?.Dispose();
                    _readonly?.Dispose();
                }

                formfields = null;
                info = null;
                _readonly = null;

                disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
