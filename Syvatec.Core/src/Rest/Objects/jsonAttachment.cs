/*
 * Describes an attachment component: View always hands it to the view's AttachmentView, since the
 * switch has only a default case, and Clone merges template values only through
 * jsonComponent.Clone.
 */
using MvvmCross;
using Newtonsoft.Json;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.Interfaces;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Rest.Objects
{
    [JsonObject("attachment")]
    public class jsonAttachment : jsonComponent
    {
        public override void View(IDynamicView view, object parent, object format)
        {
            switch (component)
            {
                default:
                    view.AttachmentView(this, parent, format);
                    break;
            }
        }

        public void Clone(jsonAttachment other)
        {
            base.Clone(other);
        }
    }
}
