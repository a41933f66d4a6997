/*
 * Declares a view builder that gets one call per REST element kind. Each call takes the element, a
 * parent container and a format object as plain objects, so the same JSON description can be
 * rendered by any view that implements it. Some element types share a method name through
 * overloads: Number takes integer and currency items, and Switch takes bool and selector items.
 * jsonMultiObjectSelector feeds three different calls, so the caller picks the widget. The
 * remaining calls save state, close the view and update it.
 */
using System.Threading.Tasks;
using Syvatec.Core.Rest.Objects;


namespace Syvatec.Core.Interfaces
{
    public interface IDynamicView
    {
        bool Closing { get; set; }

        void Form(jsonComponent_Form form, object parent, object format);
        void Text(jsonItemEdit_String text, object parent, object format);
        void TextArea(jsonItemEdit_String textArea, object parent, object format);
        void Number(jsonItemEdit_Integer number, object parent, object format);
        void Number(jsonItemEdit_Currency number, object parent, object format);
        void Date(jsonItemEdit_Date date, object parent, object format);
        void DateTime(jsonItemEdit_DateTime dateTime, object parent, object format);
        void Time(jsonItemEdit_Time time, object parent, object format);
        void Switch(jsonItemEdit_Bool boolean, object parent, object format);
        /// <summary>
        /// Passing a jsonItemSelector here shows it as a switch. The Enumerated call below takes
        /// the same type.
        /// </summary>
        void Switch(jsonItemSelector enumerated, object parent, object format);
        void Enumerated(jsonItemSelector combo, object parent, object format);
        void Combo(jsonObjectSelector combo, object parent, object format);
        void Autocomplete(jsonObjectSelector combo, object parent, object format);
        void ActionLink(jsonComponent_Command actionLink, object parent, object format);
        void Panel(jsonComponent_Panel date, object parent, object format);
        void ListView(jsonObjectList listView, object parent, object format);
        void MultiAutocomplete(jsonMultiObjectSelector combo, object parent, object format);
        void CheckedListView(jsonMultiObjectSelector checkedListView, object parent, object format);
        void ComboListView(jsonMultiObjectSelector comboListView, object parent, object format);
        void AttachmentView(jsonAttachment attachment, object parent, object format);

        /// <summary>
        /// The saveState flag tells the implementer whether to keep state before it disables
        /// binding.
        /// </summary>
        void SaveStateAndDisableBinding(bool saveState);
        /// <summary>
        /// The lastView flag tells the implementer whether this close is for the last view.
        /// </summary>
        void Close(bool lastView);
        Task Update(bool onlyRaiseProp);
    }
}
