/*
 * Searchable selector over a set of values, rendered as a switch when component is "check" and as
 * an enumerated choice for any other component value, including null. Clone fills values from the
 * template through its Clone method, and Dispose frees whatever values this instance holds.
 */
using Newtonsoft.Json;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.Interfaces;
using Syvatec.Core.Filters;
using Syvatec.Core.ViewModels;
using Newtonsoft.Json.Converters;

namespace Syvatec.Core.Rest.Objects
{
    [JsonObject("itemSelector")]
    public class jsonItemSelector : jsonSearchable
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public jsonModelviewProp.EModelviewPropPrimitive primitive { get; set; }
        public DynamicObject values { get; set; }

        public override void View(IDynamicView view, object parent, object format)
        {
            switch (component)
            {
                case "check":
                    view.Switch(this, parent, format);
                    break;
                default:
                    view.Enumerated(this, parent, format);
                    break;
            }
        }

        public void Clone(jsonItemSelector other)
        {
            base.Clone(other);

            if (values==null && other.values!=null)
                values = (DynamicObject)other.values.Clone();
        }

        private bool disposed=false;

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    values?.Dispose();
                }

                values = null;

                disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
