/*
 * Boolean edit item that View always renders with the view's Switch method; Clone adds nothing
 * beyond jsonItemEdit.Clone.
 */
using Newtonsoft.Json;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.Interfaces;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Rest.Objects
{
    [JsonObject("itemEdit_Bool")]
    public class jsonItemEdit_Bool : jsonItemEdit
    {
        public override void View(IDynamicView view, object parent, object format)
        {
            view.Switch(this, parent, format);
        }

        public void Clone(jsonItemEdit_Bool other)
        {
            base.Clone(other);
        }
    }
}
