/*
 * Panel component whose View always hands it to the view's Panel method, passing the format
 * argument, which hides the format property inside View. Clone fills unset settings from a
 * template after jsonComponent.Clone and borrows the template's formfields by reference, so
 * Dispose skips freeing them.
 */
using Syvatec.Core.Rest.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Syvatec.Core.Interfaces;
using Syvatec.Core.ViewModels;
using Syvatec.Core.Filters;

namespace Syvatec.Core.Rest.Objects
{
    [JsonObject("component_panel")]
    public class jsonComponent_Panel : jsonComponent
    {
        public enum EComponentPanelStatus
        {
            expanded,
            collapsed
        }
        public bool collapsable { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public EComponentPanelStatus status { get; set; }
        public string format { get; set; }
        public IRestField[] formfields { get; set; }

        public override void View(IDynamicView view, object parent, object format)
        {
            switch (component)
            {
                default:
                    view.Panel(this, parent, format);
                    break;
            }
        }

        public void Clone(jsonComponent_Panel other)
        {
            base.Clone(other);

            // false counts as unset, so a local false cannot override a template's true.
            if (!collapsable)
                collapsable = other.collapsable;
            // status 0 is expanded, so a local expanded is replaced by the template's status:
            // local expanded with template collapsed gives collapsed.
            if (status==0)
                status = other.status;
            if (string.IsNullOrEmpty(format))
                format = other.format;
            // Fields are shared with the template and are left for the template to dispose.
            if (formfields==null)
            {
                formfields = other.formfields;
                // Stays false when the template has no fields either.
                sharedFields = formfields != null;
            }
        }

        private bool sharedFields = false;

        private bool disposed = false;

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (!sharedFields)
                        formfields?.Dispose();
                }

                format = null;
                formfields = null;

                disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
