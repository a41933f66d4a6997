/*
 * Describes an action or button component that any view draws as an action link. The base Clone
 * runs first, merging bindings, filters and the actions list against the template; this class then
 * fills its own unset fields from the same template. Dispose releases the deep-copied parameters
 * and default filter, then hands the rest of the cleanup to the base chain.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Syvatec.Core.Filters;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.Interfaces;
using Syvatec.Core.ViewModels;
using Syvatec.Core.Converters;

namespace Syvatec.Core.Rest.Objects
{
    /// <summary>
    /// Action or button component; the type, source and icon use custom converters from JSON.
    /// </summary>
    [JsonObject("component_command")]
    public class jsonComponent_Command : jsonComponent
    {
        public enum EActionLinkIconType
        {
            /// <summary>
            /// Empty string maps to none, the zero value that Clone treats as unset.
            /// </summary>
            [EnumMember(Value = "")] none,
            unknown,
            search,
            @new,
            edit,
            delete,
            copy,
            paste,
            cut,
            format,
            mark,
            confirm,
            cancel,
            import,
            export,
            up,
            down,
            first,
            last,
            hand_right,
            pivot,
            refresh,
            view,
            other,
            cleanup,
            advsearch,
            workflowaudit,
            select,
            board,
            close,
            history,
            save,
            add, addfile, filter, folder, LockMinusOutline, DeleteOutline, OkOutOfCircle, CancelOutOfCircle, DotsVertical,
            migrated_refresh, migrated_information, migrated_plus_components, ICON_BACK, ICON_DROP, ICON_EDIT, ICON_FILE_UPLOAD,
            ICON_GOTO, ICON_HELP, ICON_MORE, ICON_OK, ICON_PAPERCLIP, ICON_REDO, ICON_SAVE, ICON_SELECT, ICON_WARNING, ICON_YES
        }
        public enum EActionLinkSource
        {
            [EnumMember(Value = "")] none,
            unknown,
            column,
            row,
            cell,
            selectedrows,
            UI_List_Action, UI_Table_Action, DYNAMIC_FAB, DYNAMIC_CARDFAB
        }
        /// <summary>
        /// When the JSON leaves out type, the property keeps unknown, the zero value, and that is
        /// the case Clone treats as unset.
        /// </summary>
        public enum EActionLinkType
        {
            unknown,
            submit,
            cancel,
            @new,
            /// <summary>
            /// Here the empty string maps to other, not to the first value.
            /// </summary>
            [EnumMember(Value = "")] other,
            otherinline,
            refresh,
            select,
            submitDB,
            search,
            view,
            edit,
            delete,
            duplicate,
            openboard,
            csvimport,
            history,
            trash,
            workflow,
            workflowaudit
        }
        public string action { get; set; }
        public DynamicObject parameters { get; set; }
        [JsonConverter(typeof(SourceConverter))]
        public EActionLinkSource source { get; set; }
        [JsonConverter(typeof(IconTypeConverter))]
        public EActionLinkIconType icontype { get; set; }
        [JsonConverter(typeof(TypeConverter))]
        public EActionLinkType type { get; set; }

        /// <summary>
        /// Maps the reserved JSON name "default".
        /// </summary>
        [JsonProperty("default")] public SyvatecFilter _default { get; set; }
        /// <summary>
        /// Clone does not copy this flag, so a cloned command keeps its own value, false by
        /// default.
        /// </summary>
        public bool showinmenu { get; set; }

        public override void View(IDynamicView view, object parent, object format)
        {
            // The switch has only a default case, so every component name, null included, leads to
            // ActionLink.
            switch (component)
            {
                default:
                    view.ActionLink(this, parent, format);
                    break;
            }
        }

        public void Clone(jsonComponent_Command other)
        {
            // The base merge must come first, because it also fills in inherited fields such as
            // bind and title that this command relies on.
            base.Clone(other);

            if (string.IsNullOrEmpty(action))
                action = other.action;
            // _default and parameters are deep copies rather than shared references, which is why
            // Dispose below can release them without checking whether they came from the template.
            if (_default==null && other._default!=null)
                _default = SyvatecFilter.Clone(other._default);
            if (parameters==null && other.parameters!=null)
                parameters = (DynamicObject)other.parameters.Clone();
            // Zero (none) means unset for source and icon, so these come from the template.
            if (source==0)
                source = other.source;
            if (icontype==0)
                icontype = other.icontype;
            // The zero value unknown stands for unset here, so an explicit
            // submit is kept and an unset type comes from the template.
            if (type== jsonComponent_Command.EActionLinkType.unknown)
                type = other.type;
        }

        /// <summary>
        /// This flag is separate from the private flag in each base class, so each level runs its
        /// own cleanup only once while the call still goes up the chain.
        /// </summary>
        private bool disposed = false;

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    parameters?.Dispose();
                    _default?.Dispose();
                }

                // References are cleared even when disposing is false, but only the disposing path
                // calls Dispose on the owned objects.
                action = null;
                parameters = null;
                _default = null;

                disposed = true;
            }

            // The base call runs on repeated calls too; each base level skips its own cleanup once
            // its flag is set.
            base.Dispose(disposing);
        }
    }
}
